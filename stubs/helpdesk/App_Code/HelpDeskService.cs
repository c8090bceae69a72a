// Stand-in for the help desk's SOAP service (webservice.asmx), the one call the CRM makes through its
// proxy class for the help desk (Reference.cs): GetHdIdFromCrmId(sharedSecret, crmId) -> the help desk's
// company id for a CRM company, or nil when it has none. A wrong shared secret gets a SOAP fault.
// SOAP 1.1, document/literal wrapped; the answer is given in the namespace the request came in.
// Its data is in web.config.
using System;
using System.Configuration;
using System.Security;
using System.Web;
using System.Xml;

public class HelpDeskService : IHttpHandler
{
	const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";

	public bool IsReusable { get { return true; } }

	public void ProcessRequest(HttpContext context)
	{
		var request = new XmlDocument();
		request.Load(context.Request.InputStream);
		var ns = new XmlNamespaceManager(request.NameTable);
		ns.AddNamespace("soap", Soap);
		var call = (XmlElement)request.SelectSingleNode("/soap:Envelope/soap:Body/*", ns);

		context.Response.ContentType = "text/xml; charset=utf-8";
		var secret = call["sharedSecret", call.NamespaceURI];
		if (secret == null || secret.InnerText != ConfigurationManager.AppSettings["SharedSecret"])
		{
			Fault(context, "Wrong shared secret.");
			return;
		}
		var crmId = call["crmId", call.NamespaceURI];
		var hdId = crmId == null ? null : ConfigurationManager.AppSettings["CrmCompany:" + crmId.InnerText.Trim()];

		var result = hdId == null
			? "<GetHdIdFromCrmIdResult xsi:nil=\"true\" />"
			: "<GetHdIdFromCrmIdResult>" + hdId + "</GetHdIdFromCrmIdResult>";
		context.Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
			"<soap:Envelope xmlns:soap=\"" + Soap + "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><soap:Body>" +
			"<GetHdIdFromCrmIdResponse xmlns=\"" + SecurityElement.Escape(call.NamespaceURI) + "\">" + result + "</GetHdIdFromCrmIdResponse>" +
			"</soap:Body></soap:Envelope>");
	}

	static void Fault(HttpContext context, string message)
	{
		context.Response.StatusCode = 500;
		context.Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
			"<soap:Envelope xmlns:soap=\"" + Soap + "\"><soap:Body><soap:Fault>" +
			"<faultcode>soap:Client</faultcode><faultstring>" + message + "</faultstring><detail />" +
			"</soap:Fault></soap:Body></soap:Envelope>");
	}
}
