using System;
using Xunit;

namespace ZendeBex.Tests
{
	public class ImagesTests
	{
		[Fact]
		public void The_logo_the_menu_tab_and_a_default_avatar_are_served()
		{
			var anonymous = new Browser();
			Assert.StartsWith("\uFFFDPNG", anonymous.Get("LogoImage.ashx").Html);
			Assert.StartsWith("\uFFFDPNG", anonymous.Get("MenuImage.ashx").Html);
			Assert.Contains("LogoImage.ashx", anonymous.Get("Login.aspx").Html);

			var p = Browser.SignIn().Get("AvatarImage.ashx?CompanyID=" + int.MaxValue);
			Assert.EndsWith("images/company.gif", p.Url);
			Assert.StartsWith("GIF89a", p.Html);
		}
	}
}
