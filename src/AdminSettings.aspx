<%@ Page Title="Settings" Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" CodeBehind="AdminSettings.aspx.cs" Inherits="ZendeBex.AdminSettings" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="tabmenu2" runat="server">
</asp:Content>
<asp:Content ID="Content3" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
	<h2><a href="Admin.aspx">Administration</a> &gt; <asp:Label ID="lblsettings" runat="server" Text="Settings" /></h2>
	<p><asp:Button ID="btnSaveTop" runat="server" Text="Save" OnClick="btnSave_Click" /></p>
	<div id="divTestEmail" runat="server" visible="false"></div>

	<h3><asp:Label ID="lblDesign" runat="server" Text="Design" EnableViewState="false" /></h3>
	<table>
		<tr><td>Header colour (hex):</td><td>
			<asp:TextBox ID="tbHeaderBGColor" runat="server" MaxLength="6" Enabled="false" />
			<asp:RegularExpressionValidator ID="rgxvHeaderColor" runat="server" ControlToValidate="tbHeaderBGColor" ValidationExpression="[0-9a-fA-F]{6}" Display="Dynamic" ErrorMessage="six hex digits, e.g. 34383E" />
		</td></tr>
		<tr><td>Menu bar colour (hex):</td><td>
			<asp:TextBox ID="tbMenuBarBGColor" runat="server" MaxLength="6" Enabled="false" />
			<asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="tbMenuBarBGColor" ValidationExpression="[0-9a-fA-F]{6}" Display="Dynamic" ErrorMessage="six hex digits, e.g. 4C5B6B" />
		</td></tr>
		<tr><td>Logo (PNG):</td><td><asp:FileUpload ID="fileLogo" runat="server" Enabled="false" /></td></tr>
		<tr><td></td><td><asp:Button ID="btnResetDesign" runat="server" Text="Reset the design" OnClick="btnResetDesign_Click" CausesValidation="false" /></td></tr>
	</table>

	<h3>General</h3>
	<table>
		<tr><td>Title:</td><td><asp:TextBox ID="tbInstanceDescr" runat="server" /></td></tr>
		<tr id="trInstanceName" runat="server"><td>Instance name:</td><td><asp:TextBox ID="tbInstanceName" runat="server" /></td></tr>
		<tr id="trInstanceDomain" runat="server"><td>Custom domain:</td><td><asp:TextBox ID="tbInstanceDomain" runat="server" /></td></tr>
	</table>

	<h3><asp:Label ID="lblVarious" runat="server" Text="Various" /></h3>
	<table>
		<tr><td></td><td><asp:CheckBox ID="chkAllowUserRegistration" runat="server" Text="Allow users to register" /></td></tr>
		<tr><td></td><td><asp:CheckBox ID="cbShowTagListAsMenu" runat="server" Text="Show tags as a list instead of a cloud" /></td></tr>
		<tr><td></td><td><asp:CheckBox ID="cbShowEntitiesToSubscribersOnly" runat="server" Text="Non-admins see only what is assigned to them or what they follow" /></td></tr>
		<tr><td><asp:Label ID="lblMaxAttachSize" runat="server" Text="Max. attachment size (KB):" /></td><td><asp:TextBox ID="tbMaxAttachSize" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblAutoLoginSharedSecret" runat="server" Text="Auto-login shared secret:" /></td><td>
			<asp:TextBox ID="tbAutoLoginSharedSecret" runat="server" />
			<asp:Label ID="lblAutoLoginSharedSecretHelp" runat="server" Text="used by AutoLogin.aspx" />
		</td></tr>
		<tr><td><asp:Label ID="lblServerTimeOffset" runat="server" Text="Server time offset:" /></td><td>
			<asp:TextBox ID="tbServerTimeOffset" runat="server" />
			<asp:Label ID="Label1" runat="server" Text="hours" />
		</td></tr>
	</table>

	<h3>Outgoing mail (SMTP)</h3>
	<div id="divDefaultSMTP" runat="server"><asp:CheckBox ID="cbUseDefaultSMTP" runat="server" Text="Use the default mail server" /></div>
	<table>
		<tr><td><asp:Label ID="lblFrom" runat="server" Text="From address:" /></td><td><asp:TextBox ID="tbFrom" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblReplyTo" runat="server" Text="Reply-to address:" /></td><td><asp:TextBox ID="tbReplyTo" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblSMTPServer" runat="server" Text="Server:" /></td><td><asp:TextBox ID="tbSMTPServer" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblSMTPPort" runat="server" Text="Port:" /></td><td><asp:TextBox ID="tbSMTPPort" runat="server" /></td></tr>
		<tr><td></td><td><asp:CheckBox ID="cbSmtpAuth" runat="server" Text="Server requires authentication" /></td></tr>
		<tr><td><asp:Label ID="lblSMTPUser" runat="server" Text="User:" /></td><td><asp:TextBox ID="tbSMTPUser" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblSMTPPassword" runat="server" Text="Password:" /></td><td><asp:TextBox ID="tbSMTPPsw" runat="server" TextMode="Password" /></td></tr>
		<tr><td></td><td><asp:CheckBox ID="cbSMTPUseSSL" runat="server" Text="Use SSL" /></td></tr>
		<tr><td></td><td>
			<asp:Button ID="btnTestSMTP" runat="server" Text="Send a test email" OnClick="btnTestSMTP_Click" CausesValidation="false"
				OnClientClick="return askTestEmail();" />
			<asp:HiddenField ID="hiddenTestEmail" runat="server" />
			<script type="text/javascript">
				function askTestEmail() {
					var a = prompt('Send the test email to:', '');
					if (!a) return false;
					document.getElementById('<%= hiddenTestEmail.ClientID %>').value = a;
					return true;
				}
			</script>
		</td></tr>
	</table>

	<h3><asp:Label ID="lblIncomingHandler" runat="server" Text="Incoming mail" /></h3>
	<p><asp:Label ID="lblIcomingPrompt" runat="server" Text="Emails from known contacts and companies are filed as notes." /></p>
	<table>
		<tr><td></td><td><asp:CheckBox ID="cbMailCheckerEnabled" runat="server" Text="Check the mailbox" /></td></tr>
		<tr><td></td><td><asp:CheckBox ID="cbMailCheckerAllowUnregisteredContacts" runat="server" Text="Create leads from unknown senders" /></td></tr>
		<tr><td><asp:Label ID="lblInterval" runat="server" Text="Interval (minutes):" /></td><td><asp:TextBox ID="tbMailCheckerInterval" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblPOPAddress" runat="server" Text="Server:" /></td><td><asp:TextBox ID="tbPOPServer" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblPOPPort" runat="server" Text="Port:" /></td><td><asp:TextBox ID="tbPOPPort" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblPOPLogin" runat="server" Text="Login:" /></td><td><asp:TextBox ID="tbPOPLogin" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblPOPPassword" runat="server" Text="Password:" /></td><td><asp:TextBox ID="tbPOPPassword" runat="server" TextMode="Password" /></td></tr>
		<tr><td></td><td><asp:CheckBox ID="cbMailCheckerUseSSL" runat="server" Text="Use SSL" /></td></tr>
		<tr><td></td><td><asp:CheckBox ID="cbMailCheckerIsImap" runat="server" Text="IMAP (otherwise POP3)" /></td></tr>
		<tr><td></td><td><asp:Button ID="btnTestPOP" runat="server" Text="Test the connection" OnClick="btnTestPOP_Click" CausesValidation="false" /></td></tr>
	</table>

	<h3>Help desk integration</h3>
	<table>
		<tr><td><asp:Label ID="lblHDRootUrl" runat="server" Text="Help desk URL:" /></td><td><asp:TextBox ID="tbHDRootUrl" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblHDSharedKey" runat="server" Text="Shared key:" /></td><td><asp:TextBox ID="tbHDSharedKey" runat="server" /></td></tr>
	</table>

	<p><asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" /></p>
</asp:Content>
