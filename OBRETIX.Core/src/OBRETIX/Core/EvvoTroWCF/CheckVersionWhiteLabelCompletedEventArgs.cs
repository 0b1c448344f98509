namespace OBRETIX.Core.EvvoTroWCF {
    using System.CodeDom.Compiler;
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using System.Diagnostics;
    
    
    /// <remarks/>
    [GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class CheckVersionWhiteLabelCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal CheckVersionWhiteLabelCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public OBRETIX.Core.EvvoTroWCF.VersionResult Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((OBRETIX.Core.EvvoTroWCF.VersionResult)(this.results[0]));
            }
        }
    }
}
