/*
 * Pairs a label's address text with its kind from LabelTypes.
 */
namespace ZendeBex.BusinessLayer.VCard
{
	public class Label
	{
		public string Address { get; set; }
		public LabelTypes LabelType { get; set; }
	}

	public enum LabelTypes
	{
		DOM,
		INTL,
		POSTAL,
		PARCEL,
	}
}
