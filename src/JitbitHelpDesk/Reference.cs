namespace ZendeBex.JitbitHelpDesk {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WebServiceSoap", Namespace="http://www.jitbit.com/helpdesk-software/")]
    public partial class WebService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetHdIdFromCrmIdOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public WebService() {
            this.Url = "https://support.jitbit.com/helpdesk/webservice.asmx";
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event GetHdIdFromCrmIdCompletedEventHandler GetHdIdFromCrmIdCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.jitbit.com/helpdesk-software/GetHdIdFromCrmId", RequestNamespace="http://www.jitbit.com/helpdesk-software/", ResponseNamespace="http://www.jitbit.com/helpdesk-software/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public int? GetHdIdFromCrmId(string sharedSecret, int crmId) {
            object[] results = this.Invoke("GetHdIdFromCrmId", new object[] {
                        sharedSecret,
                        crmId});
            return ((int?)(results[0]));
        }
        
        public void GetHdIdFromCrmIdAsync(string sharedSecret, int crmId) {
            this.GetHdIdFromCrmIdAsync(sharedSecret, crmId, null);
        }
        
        public void GetHdIdFromCrmIdAsync(string sharedSecret, int crmId, object userState) {
            if ((this.GetHdIdFromCrmIdOperationCompleted == null)) {
                this.GetHdIdFromCrmIdOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetHdIdFromCrmIdOperationCompleted);
            }
            this.InvokeAsync("GetHdIdFromCrmId", new object[] {
                        sharedSecret,
                        crmId}, this.GetHdIdFromCrmIdOperationCompleted, userState);
        }
        
        private void OnGetHdIdFromCrmIdOperationCompleted(object arg) {
            if ((this.GetHdIdFromCrmIdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetHdIdFromCrmIdCompleted(this, new GetHdIdFromCrmIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void GetHdIdFromCrmIdCompletedEventHandler(object sender, GetHdIdFromCrmIdCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GetHdIdFromCrmIdCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetHdIdFromCrmIdCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int? Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int?)(this.results[0]));
            }
        }
    }
}
