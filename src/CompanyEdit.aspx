<%@ Page Language="C#" MasterPageFile="~/ZendeBex.master" AutoEventWireup="true" Inherits="ZendeBex.CompanyEdit" CodeBehind="CompanyEdit.aspx.cs" Title="Company" %>
<%@ Import Namespace="ZendeBex.BusinessLayer" %>
<%@ Register Src="~/TagsTextBox.ascx" TagName="TagsTextBox" TagPrefix="uc" %>
<asp:Content ContentPlaceHolderID="head" runat="server"></asp:Content>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<h2><asp:Label ID="lblTitle" runat="server" Text="Company" /></h2>
<table>
	<tr><td>Name:</td><td><asp:TextBox ID="tbName" runat="server" />
		<asp:RequiredFieldValidator ID="rqvName" runat="server" ControlToValidate="tbName" ErrorMessage="required" Display="Dynamic" />
		<asp:CustomValidator ID="cvldUnqueName" runat="server" ControlToValidate="tbName" OnServerValidate="cvldUnqueName_ServerValidate" ErrorMessage="a company with this name already exists" Display="Dynamic" /></td></tr>
	<tr><td>Tags:</td><td><uc:TagsTextBox ID="tbTags" runat="server" /> comma separated</td></tr>
	<tr><td>Assigned to:</td><td><asp:DropDownList ID="ddlAssignTo" runat="server" /></td></tr>
	<tr><td>Email:</td><td><asp:TextBox ID="tbEmail" runat="server" /></td></tr>
	<tr><td>Website:</td><td><asp:TextBox ID="tbWebsite" runat="server" /></td></tr>
	<tr><td>Phone:</td><td><asp:TextBox ID="tbPhone" runat="server" /></td></tr>
	<tr><td>Mobile:</td><td><asp:TextBox ID="tbMobilePhone" runat="server" /></td></tr>
	<tr><td>Fax:</td><td><asp:TextBox ID="tbFax" runat="server" /></td></tr>
	<tr><td>Address:</td><td><asp:TextBox ID="tbAddress1" runat="server" /><br /><asp:TextBox ID="tbAddress2" runat="server" /></td></tr>
	<tr><td>City:</td><td><asp:TextBox ID="tbCity" runat="server" /></td></tr>
	<tr><td>State/Region:</td><td><asp:TextBox ID="tbStateRegion" runat="server" /></td></tr>
	<tr><td>Country:</td><td><asp:DropDownList ID="ddlCountry" runat="server">
		<asp:ListItem Value=""></asp:ListItem>
		<asp:ListItem>Afghanistan</asp:ListItem>
		<asp:ListItem>Albania</asp:ListItem>
		<asp:ListItem>Algeria</asp:ListItem>
		<asp:ListItem>Andorra</asp:ListItem>
		<asp:ListItem>Angola</asp:ListItem>
		<asp:ListItem>Antigua and Barbuda</asp:ListItem>
		<asp:ListItem>Argentina</asp:ListItem>
		<asp:ListItem>Armenia</asp:ListItem>
		<asp:ListItem>Australia</asp:ListItem>
		<asp:ListItem>Austria</asp:ListItem>
		<asp:ListItem>Azerbaijan</asp:ListItem>
		<asp:ListItem>Bahamas</asp:ListItem>
		<asp:ListItem>Bahrain</asp:ListItem>
		<asp:ListItem>Bangladesh</asp:ListItem>
		<asp:ListItem>Barbados</asp:ListItem>
		<asp:ListItem>Belarus</asp:ListItem>
		<asp:ListItem>Belgium</asp:ListItem>
		<asp:ListItem>Belize</asp:ListItem>
		<asp:ListItem>Benin</asp:ListItem>
		<asp:ListItem>Bhutan</asp:ListItem>
		<asp:ListItem>Bolivia</asp:ListItem>
		<asp:ListItem>Bosnia and Herzegovina</asp:ListItem>
		<asp:ListItem>Botswana</asp:ListItem>
		<asp:ListItem>Brazil</asp:ListItem>
		<asp:ListItem>Brunei</asp:ListItem>
		<asp:ListItem>Bulgaria</asp:ListItem>
		<asp:ListItem>Burkina Faso</asp:ListItem>
		<asp:ListItem>Burundi</asp:ListItem>
		<asp:ListItem>Cambodia</asp:ListItem>
		<asp:ListItem>Cameroon</asp:ListItem>
		<asp:ListItem>Canada</asp:ListItem>
		<asp:ListItem>Cape Verde</asp:ListItem>
		<asp:ListItem>Central African Republic</asp:ListItem>
		<asp:ListItem>Chad</asp:ListItem>
		<asp:ListItem>Chile</asp:ListItem>
		<asp:ListItem>China</asp:ListItem>
		<asp:ListItem>Colombia</asp:ListItem>
		<asp:ListItem>Comoros</asp:ListItem>
		<asp:ListItem>Congo</asp:ListItem>
		<asp:ListItem>Costa Rica</asp:ListItem>
		<asp:ListItem>Croatia</asp:ListItem>
		<asp:ListItem>Cuba</asp:ListItem>
		<asp:ListItem>Cyprus</asp:ListItem>
		<asp:ListItem>Czech Republic</asp:ListItem>
		<asp:ListItem>Democratic Republic of the Congo</asp:ListItem>
		<asp:ListItem>Denmark</asp:ListItem>
		<asp:ListItem>Djibouti</asp:ListItem>
		<asp:ListItem>Dominica</asp:ListItem>
		<asp:ListItem>Dominican Republic</asp:ListItem>
		<asp:ListItem>Ecuador</asp:ListItem>
		<asp:ListItem>Egypt</asp:ListItem>
		<asp:ListItem>El Salvador</asp:ListItem>
		<asp:ListItem>Equatorial Guinea</asp:ListItem>
		<asp:ListItem>Eritrea</asp:ListItem>
		<asp:ListItem>Estonia</asp:ListItem>
		<asp:ListItem>Ethiopia</asp:ListItem>
		<asp:ListItem>Fiji</asp:ListItem>
		<asp:ListItem>Finland</asp:ListItem>
		<asp:ListItem>France</asp:ListItem>
		<asp:ListItem>Gabon</asp:ListItem>
		<asp:ListItem>Gambia</asp:ListItem>
		<asp:ListItem>Georgia</asp:ListItem>
		<asp:ListItem>Germany</asp:ListItem>
		<asp:ListItem>Ghana</asp:ListItem>
		<asp:ListItem>Greece</asp:ListItem>
		<asp:ListItem>Grenada</asp:ListItem>
		<asp:ListItem>Guatemala</asp:ListItem>
		<asp:ListItem>Guinea</asp:ListItem>
		<asp:ListItem>Guinea-Bissau</asp:ListItem>
		<asp:ListItem>Guyana</asp:ListItem>
		<asp:ListItem>Haiti</asp:ListItem>
		<asp:ListItem>Honduras</asp:ListItem>
		<asp:ListItem>Hong Kong</asp:ListItem>
		<asp:ListItem>Hungary</asp:ListItem>
		<asp:ListItem>Iceland</asp:ListItem>
		<asp:ListItem>India</asp:ListItem>
		<asp:ListItem>Indonesia</asp:ListItem>
		<asp:ListItem>Iran</asp:ListItem>
		<asp:ListItem>Iraq</asp:ListItem>
		<asp:ListItem>Ireland</asp:ListItem>
		<asp:ListItem>Israel</asp:ListItem>
		<asp:ListItem>Italy</asp:ListItem>
		<asp:ListItem>Ivory Coast</asp:ListItem>
		<asp:ListItem>Jamaica</asp:ListItem>
		<asp:ListItem>Japan</asp:ListItem>
		<asp:ListItem>Jordan</asp:ListItem>
		<asp:ListItem>Kazakhstan</asp:ListItem>
		<asp:ListItem>Kenya</asp:ListItem>
		<asp:ListItem>Kiribati</asp:ListItem>
		<asp:ListItem>Kuwait</asp:ListItem>
		<asp:ListItem>Kyrgyzstan</asp:ListItem>
		<asp:ListItem>Laos</asp:ListItem>
		<asp:ListItem>Latvia</asp:ListItem>
		<asp:ListItem>Lebanon</asp:ListItem>
		<asp:ListItem>Lesotho</asp:ListItem>
		<asp:ListItem>Liberia</asp:ListItem>
		<asp:ListItem>Libya</asp:ListItem>
		<asp:ListItem>Liechtenstein</asp:ListItem>
		<asp:ListItem>Lithuania</asp:ListItem>
		<asp:ListItem>Luxembourg</asp:ListItem>
		<asp:ListItem>Madagascar</asp:ListItem>
		<asp:ListItem>Malawi</asp:ListItem>
		<asp:ListItem>Malaysia</asp:ListItem>
		<asp:ListItem>Maldives</asp:ListItem>
		<asp:ListItem>Mali</asp:ListItem>
		<asp:ListItem>Malta</asp:ListItem>
		<asp:ListItem>Marshall Islands</asp:ListItem>
		<asp:ListItem>Mauritania</asp:ListItem>
		<asp:ListItem>Mauritius</asp:ListItem>
		<asp:ListItem>Mexico</asp:ListItem>
		<asp:ListItem>Micronesia</asp:ListItem>
		<asp:ListItem>Moldova</asp:ListItem>
		<asp:ListItem>Monaco</asp:ListItem>
		<asp:ListItem>Mongolia</asp:ListItem>
		<asp:ListItem>Montenegro</asp:ListItem>
		<asp:ListItem>Morocco</asp:ListItem>
		<asp:ListItem>Mozambique</asp:ListItem>
		<asp:ListItem>Myanmar</asp:ListItem>
		<asp:ListItem>Namibia</asp:ListItem>
		<asp:ListItem>Nauru</asp:ListItem>
		<asp:ListItem>Nepal</asp:ListItem>
		<asp:ListItem>Netherlands</asp:ListItem>
		<asp:ListItem>New Zealand</asp:ListItem>
		<asp:ListItem>Nicaragua</asp:ListItem>
		<asp:ListItem>Niger</asp:ListItem>
		<asp:ListItem>Nigeria</asp:ListItem>
		<asp:ListItem>North Korea</asp:ListItem>
		<asp:ListItem>North Macedonia</asp:ListItem>
		<asp:ListItem>Norway</asp:ListItem>
		<asp:ListItem>Oman</asp:ListItem>
		<asp:ListItem>Pakistan</asp:ListItem>
		<asp:ListItem>Palau</asp:ListItem>
		<asp:ListItem>Panama</asp:ListItem>
		<asp:ListItem>Papua New Guinea</asp:ListItem>
		<asp:ListItem>Paraguay</asp:ListItem>
		<asp:ListItem>Peru</asp:ListItem>
		<asp:ListItem>Philippines</asp:ListItem>
		<asp:ListItem>Poland</asp:ListItem>
		<asp:ListItem>Portugal</asp:ListItem>
		<asp:ListItem>Puerto Rico</asp:ListItem>
		<asp:ListItem>Qatar</asp:ListItem>
		<asp:ListItem>Romania</asp:ListItem>
		<asp:ListItem>Russia</asp:ListItem>
		<asp:ListItem>Rwanda</asp:ListItem>
		<asp:ListItem>Saint Kitts and Nevis</asp:ListItem>
		<asp:ListItem>Saint Lucia</asp:ListItem>
		<asp:ListItem>Saint Vincent and the Grenadines</asp:ListItem>
		<asp:ListItem>Samoa</asp:ListItem>
		<asp:ListItem>San Marino</asp:ListItem>
		<asp:ListItem>Sao Tome and Principe</asp:ListItem>
		<asp:ListItem>Saudi Arabia</asp:ListItem>
		<asp:ListItem>Senegal</asp:ListItem>
		<asp:ListItem>Serbia</asp:ListItem>
		<asp:ListItem>Seychelles</asp:ListItem>
		<asp:ListItem>Sierra Leone</asp:ListItem>
		<asp:ListItem>Singapore</asp:ListItem>
		<asp:ListItem>Slovakia</asp:ListItem>
		<asp:ListItem>Slovenia</asp:ListItem>
		<asp:ListItem>Solomon Islands</asp:ListItem>
		<asp:ListItem>Somalia</asp:ListItem>
		<asp:ListItem>South Africa</asp:ListItem>
		<asp:ListItem>South Korea</asp:ListItem>
		<asp:ListItem>South Sudan</asp:ListItem>
		<asp:ListItem>Spain</asp:ListItem>
		<asp:ListItem>Sri Lanka</asp:ListItem>
		<asp:ListItem>Sudan</asp:ListItem>
		<asp:ListItem>Suriname</asp:ListItem>
		<asp:ListItem>Swaziland</asp:ListItem>
		<asp:ListItem>Sweden</asp:ListItem>
		<asp:ListItem>Switzerland</asp:ListItem>
		<asp:ListItem>Syria</asp:ListItem>
		<asp:ListItem>Taiwan</asp:ListItem>
		<asp:ListItem>Tajikistan</asp:ListItem>
		<asp:ListItem>Tanzania</asp:ListItem>
		<asp:ListItem>Thailand</asp:ListItem>
		<asp:ListItem>Togo</asp:ListItem>
		<asp:ListItem>Tonga</asp:ListItem>
		<asp:ListItem>Trinidad and Tobago</asp:ListItem>
		<asp:ListItem>Tunisia</asp:ListItem>
		<asp:ListItem>Turkey</asp:ListItem>
		<asp:ListItem>Turkmenistan</asp:ListItem>
		<asp:ListItem>Tuvalu</asp:ListItem>
		<asp:ListItem>Uganda</asp:ListItem>
		<asp:ListItem>Ukraine</asp:ListItem>
		<asp:ListItem>United Arab Emirates</asp:ListItem>
		<asp:ListItem>United Kingdom</asp:ListItem>
		<asp:ListItem>United States</asp:ListItem>
		<asp:ListItem>Uruguay</asp:ListItem>
		<asp:ListItem>Uzbekistan</asp:ListItem>
		<asp:ListItem>Vanuatu</asp:ListItem>
		<asp:ListItem>Vatican City</asp:ListItem>
		<asp:ListItem>Venezuela</asp:ListItem>
		<asp:ListItem>Vietnam</asp:ListItem>
		<asp:ListItem>Yemen</asp:ListItem>
		<asp:ListItem>Zambia</asp:ListItem>
		<asp:ListItem>Zimbabwe</asp:ListItem>
	</asp:DropDownList></td></tr>
	<tr><td>Postal code:</td><td><asp:TextBox ID="tbPostalCode" runat="server" /></td></tr>
	<tr><td>Notes:</td><td><asp:TextBox ID="tbComments" runat="server" TextMode="MultiLine" Rows="5" Columns="40" /></td></tr>
	<asp:Repeater ID="rptCustomFields" runat="server">
		<ItemTemplate><tr><td><%# HttpUtility.HtmlEncode(Convert.ToString(Eval("FieldName"))) %><%# Convert.ToBoolean(Eval("Mandatory")) ? "*" : "" %>:</td><td><%# RenderCustomFieldInput(Eval("Type"), Eval("FieldID"), Eval("Value")) %></td></tr></ItemTemplate>
	</asp:Repeater>
	<tr><td></td><td>
		<asp:Button ID="btnSubmit" runat="server" Text="Save" OnClick="btnSubmit_Click" />
		<asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" CausesValidation="false" OnClientClick="return confirm('Delete this company?');" />
	</td></tr>
</table>

<table id="tblImage" runat="server">
	<tr><td><img src="<%= Company.GetCompanyImagePath(_companyId, Cmd) %>" alt="" /></td>
		<td>Logo (25 KB max): <asp:FileUpload ID="fileImage" runat="server" />
		<asp:Button ID="btnUpload" runat="server" Text="Upload" OnClick="btnUpload_Click" CausesValidation="false" /></td></tr>
</table>
</asp:Content>
