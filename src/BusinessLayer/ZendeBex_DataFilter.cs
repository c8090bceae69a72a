/*
 * Declares custom-field kinds and a plain From/To pair of DateTime values.
 */
using System;
using System.Xml.Serialization;

namespace ZendeBex.BusinessLayer
{
	public enum CustomFieldType { Text = 1, Date = 2, SelectionCombo = 3 }

	public struct DateRange
	{
		public DateTime From;
		public DateTime To;
	}
}
