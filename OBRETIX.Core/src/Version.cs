/*
 * Plain holder for release information: a version number kept as a string, feature text plus
 * FeaturesPT and FeaturesES variants, a download URL and a creation date. Every accessor just
 * reads or writes its backing field, with no validation.
 */
namespace OBRETIX.Core.TO
{
    /// <summary>
    /// Classe para controle da versão atual
    /// </summary>
    public class Version
    {
        #region Properties

        /// <summary>
        /// Kept as text, so ordering versions requires parsing it first.
        /// </summary>
        private string number;
        /// <summary>
        /// Número da versão
        /// </summary>
        public string Number
        {
            get { return number; }
            set { number = value; }
        }
        private string features;
        /// <summary>
        /// Funcionalidades da versão
        /// </summary>
        public string Features
        {
            get { return features; }
            set { features = value; }
        }

        private string downloadUrl;
        /// <summary>
        /// Url para download da versão
        /// </summary>
        public string DownloadUrl
        {
            get { return downloadUrl; }
            set { downloadUrl = value; }
        }

        /// <summary>
        /// Non-nullable, so it reads as DateTime.MinValue until it is assigned.
        /// </summary>
        private System.DateTime creationDate;

        public System.DateTime CreationDate
        {
            get { return creationDate; }
            set { creationDate = value; }
        }

        string featuresPT;

        public string FeaturesPT
        {
            get { return featuresPT; }
            set { featuresPT = value; }
        }

        string featuresES;

        public string FeaturesES
        {
            get { return featuresES; }
            set { featuresES = value; }
        }
        #endregion
    }
}
