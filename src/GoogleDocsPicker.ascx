<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="GoogleDocsPicker.ascx.cs" Inherits="ZendeBex.GoogleDocsPicker" %>
<span class="gdpicker">
	Google Drive file: <input type="text" class="gdurl" placeholder="link" size="30" />
	<input type="text" class="gdname" placeholder="name" size="15" />
	<input type="button" value="attach" onclick="AddGoogleDoc(this);" />
	<span class="gdfiles"></span>
</span>
<script type="text/javascript">
	//each chosen file posts as a gdFile (link) and gdFileName (name) pair
	function AddGoogleDoc(button) {
		var picker = $(button).closest(".gdpicker");
		var url = picker.find(".gdurl").val();
		var name = picker.find(".gdname").val() || url;
		if (!url) return;
		$("<span/>").text(name + " ")
			.append($("<input type='hidden' name='gdFile'/>").val(url))
			.append($("<input type='hidden' name='gdFileName'/>").val(name))
			.appendTo(picker.find(".gdfiles"));
		picker.find(".gdurl, .gdname").val("");
	}
</script>
