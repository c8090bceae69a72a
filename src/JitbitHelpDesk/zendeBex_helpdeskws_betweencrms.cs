namespace ZendeBex.JitbitHelpDesk {
    using System.Web.Services;
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.CodeDom.Compiler;

	[GeneratedCode("System.Web.Services", "4.0.30319.17929")]
	public delegate void GetHdIdFromCrmIdCompletedEventHandler(object sender, GetHdIdFromCrmIdCompletedEventArgs e);
}
