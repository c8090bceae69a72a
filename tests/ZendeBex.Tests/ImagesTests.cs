/*
 * Checks that the logo and menu image handlers serve anonymous users, and that an unknown
 * company's avatar redirects to the default company image.
 */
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
			Assert.Equal(200, anonymous.Get("LogoImage.ashx").Status);
			Assert.Equal(200, anonymous.Get("MenuImage.ashx").Status);
			Assert.Contains("LogoImage.ashx", anonymous.Get("Login.aspx").Html);

			var p = Browser.SignIn().Get("AvatarImage.ashx?CompanyID=" + int.MaxValue);
			Assert.EndsWith("images/company.gif", p.Url);
		}
	}
}
