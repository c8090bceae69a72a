using System.Web.UI.WebControls;

namespace ZendeBex
{
	public partial class Register
	{
		protected Label lblTitle;
		protected Label lblUsername;
		protected TextBox txUsername;
		protected Label lblEmail;
		protected TextBox txEmail;
		protected Label lblFirstName;
		protected TextBox tbFirstName;
		protected Label lblLastName;
		protected TextBox tbLastName;
		protected Label lblPsw;
		protected TextBox txPsw;
		protected Label lblPsw2;
		protected TextBox txConfirmPsw;
		protected Label lblCode;
		protected TextBox txImgCode;
		protected Button btnRegister;
		protected Label lblErrReq;
		protected Label lblErrPsw;
		protected Label lblErrUnameTaken;
		protected Label lblErrWrongCode;
		protected Label lblSuccess;
	}
}
