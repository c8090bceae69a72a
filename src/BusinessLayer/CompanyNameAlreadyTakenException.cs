/*
 * Exception that CreateCompany throws when the company name is already used in the instance.
 */
using System;

namespace ZendeBex.BusinessLayer
{
	public class CompanyNameAlreadyTakenException : Exception
	{
		public CompanyNameAlreadyTakenException(string message) : base(message) { }
	}
}
