namespace OBRETIX.Core.EvvoTroWCF
{
    /// <summary>
    /// The version service's answer: the latest release and its notes in each language.
    /// </summary>
    public class VersionResult
    {
        public string Number { get; set; }

        public string Features { get; set; }

        public string FeaturesPT { get; set; }

        public string FeaturesES { get; set; }

        public string DownloadUrl { get; set; }
    }
}
