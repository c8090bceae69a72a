/*
 * Stores, reads and renders custom field definitions and the values entities hold for them, all in
 * SQL tables. Definitions live in crmCustomFields, drop-down options in crmCustomFieldOptions, and
 * values in one of three value tables picked by entity type (company, contact or project). Most
 * methods take a fresh command from DBUtils.GetNewCommandObject, run one statement and close its
 * connection; SetFieldValue instead keeps one open command and hands it to GetFieldType and
 * DeleteFieldValue. Form handling runs in a cycle: RenderCustomFieldInput writes inputs named
 * CustomFieldValue{id} (or CustomFieldValueFrom/To{id}), ReadCustomFieldsFromPostBack reads those
 * names back into typed values, and SetFieldValue stores them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;

using NorviNix;

namespace ZendeBex.BusinessLayer 
{
	public static class CustomFields 
	{
		/// <summary>
		/// Inserts or updates one field value for an entity, or deletes it when value is null; any
		/// entity type other than Company, Contact or Project returns without touching the
		/// database.
		/// </summary>
		public static void SetFieldValue(int entityId, EntityType entityType, int fieldId, object value)
		{
			if(entityType != EntityType.Company && entityType != EntityType.Contact && entityType != EntityType.Project)
				return;
			
			// The two using blocks dispose both the command and its connection, even when a
			// statement throws.
			using (SqlCommand cmd = DBUtils.GetNewCommandObject())
			using (cmd.Connection)
			{
				cmd.Connection.Open();

				if(value != null)
				{
					string tableName = "";
					string idName = "";
					switch(entityType)
					{
						case EntityType.Company: 
							tableName = "crmCustomFieldCompanyValues";
							idName = "CompanyID";
							break;
						case EntityType.Contact: 
							tableName = "crmCustomFieldContactValues";
							idName = "ContactID";
							break;
						case EntityType.Project: 
							tableName = "crmCustomFieldProjectValues";
							idName = "ProjectID";
							break;
					}

					// Runs on this already-open command, so GetFieldType neither opens nor closes
					// the connection here. The field type then picks the SQL type of @Value; for
					// example, a SelectionCombo field stores its option ID as Int.
					CustomFieldType fieldType = GetFieldType(fieldId, cmd);
					// VarChar is the fallback for any field type the switch does not list.
					SqlDbType sqlFieldType = System.Data.SqlDbType.VarChar;
					switch (fieldType)
					{
						case CustomFieldType.Text :
							sqlFieldType = SqlDbType.VarChar;
							break;
						case CustomFieldType.SelectionCombo :
							sqlFieldType = SqlDbType.Int;
							break;
						case CustomFieldType.Date:
							sqlFieldType = SqlDbType.DateTime;
							break;
					}

					// Existence probe: ExecuteScalar returns null when no row matches this entity
					// and field, which selects INSERT; any match selects UPDATE.
					cmd.CommandText = string.Format("SELECT " + idName + " FROM " + tableName + " WHERE " + idName + "={0} AND FieldID={1}", entityId, fieldId);
					if(cmd.ExecuteScalar() == null) //add
						cmd.CommandText = "INSERT INTO " + tableName + " (" + idName + ", FieldID, Value) VALUES (@ID, @FieldID, @Value)";
					else //update
						cmd.CommandText = "UPDATE " + tableName + " SET Value=@Value WHERE " + idName + "=@ID and FieldID=@FieldID";

					// The INSERT and UPDATE texts use the same three parameter names, so a single
					// parameter set serves either branch.
					cmd.Parameters.AddWithValue("@ID", entityId);
					cmd.Parameters.AddWithValue("@FieldID", fieldId);					
					cmd.Parameters.Add(new SqlParameter("@Value", sqlFieldType) { Value = value });
				
					cmd.ExecuteNonQuery();
				}
				else //remove value from db
					DeleteFieldValue(fieldId, entityId, entityType, cmd);

				cmd.Connection.Close();
			}
		}

		/// <summary>
		/// Works on the caller's open command and leaves the connection open. Parameters are
		/// cleared before the DELETE so leftovers from earlier statements can't clash, and cleared
		/// again so none carry into later statements. SetFieldValue calls it only for the three
		/// mapped entity types, so the table name is always set.
		/// </summary>
		private static void DeleteFieldValue(int fieldId, int entityId, EntityType entityType, SqlCommand cmd)
		{
			string tableName = "";
			string idName = "";
			switch(entityType)
			{
				case EntityType.Company: 
					tableName = "crmCustomFieldCompanyValues";
					idName = "CompanyID";
					break;
				case EntityType.Contact: 
					tableName = "crmCustomFieldContactValues";
					idName = "ContactID";
					break;
				case EntityType.Project: 
					tableName = "crmCustomFieldProjectValues";
					idName = "ProjectID";
					break;
			}

			cmd.CommandText = "DELETE FROM " + tableName + " WHERE " + idName + "=@ID and FieldID=@FieldID";
			cmd.Parameters.Clear();
			cmd.Parameters.AddWithValue("@ID", entityId);
			cmd.Parameters.AddWithValue("@FieldID", fieldId);
			cmd.ExecuteNonQuery();
			cmd.Parameters.Clear();
		}

		/// <summary>
		/// Returns one row per custom field of the instance, in OrderByNumber order, with the
		/// columns FieldName, FieldID, Mandatory, Type and Value. Value comes from a join only when
		/// an entity type other than None and a non-zero entityId are given. Example: Contact,
		/// entityId 7, returnUnsetFields true gives LEFT JOIN crmCustomFieldContactValues ON ...
		/// AND crmCustomFieldContactValues.ContactID = 7, so fields with no stored value still
		/// appear with a null Value. With false, an INNER JOIN keeps only the fields that have a
		/// value.
		/// </summary>
		public static DataTable GetFieldValues(int instanceId, int? entityId, EntityType entityType, bool returnUnsetFields)
		{
			string tableName = "";
			string idName = "";
			switch(entityType)
			{
				case EntityType.Company: 
					tableName = "crmCustomFieldCompanyValues";
					idName = "CompanyID";
					break;
				case EntityType.Contact: 
					tableName = "crmCustomFieldContactValues";
					idName = "ContactID";
					break;
				case EntityType.Project: 
					tableName = "crmCustomFieldProjectValues";
					idName = "ProjectID";
					break;
			}

			var resultTable = new DataTable();
			using (var cmd = DBUtils.GetNewCommandObject())
			using (cmd.Connection)
			{
				cmd.Connection.Open();

				string selectStatement = "SELECT crmCustomFields.FieldName, crmCustomFields.FieldID,\r\n\t\t\t\tcrmCustomFields.Mandatory, crmCustomFields.Type";
				string fromSection = " FROM crmCustomFields " ;
				string whereSection = " WHERE crmCustomFields.InstanceID=" + instanceId;

				// The entity id sits in the JOIN condition rather than in WHERE; this lets the
				// LEFT JOIN keep fields that have no row for this entity.
				if(entityType != EntityType.None && entityId.HasValue && entityId.Value!=0)
				{
					selectStatement += string.Format(", {0}.Value ", tableName) ;
					fromSection += " " + (returnUnsetFields ? "LEFT" : "INNER") + string.Format(
						" JOIN {0} ON crmCustomFields.FieldID={0}.FieldID AND {0}.{1} = {2}",
						tableName, idName, entityId.Value);
				}else
					selectStatement += ", '' as Value";

				// A usage flag filters the fields only for the matching entity type; with
				// EntityType.None, all fields of the instance are returned.
				if(entityType==EntityType.Company)
					whereSection += " AND crmCustomFields.UsedForCompanies=1 ";
				if(entityType==EntityType.Contact)
					whereSection += " AND crmCustomFields.UsedForContacts=1 ";
				if(entityType == EntityType.Project)
					whereSection += " AND crmCustomFields.UsedForProjects=1 ";

				cmd.CommandText = selectStatement + fromSection + whereSection + " ORDER BY crmCustomFields.OrderByNumber";
				var dr = cmd.ExecuteReader();
				// DataTable.Load reads the whole result set, so the reader can be closed straight
				// after.
				resultTable.Load(dr);
				dr.Close();
				cmd.Connection.Close();
			}

			return resultTable;
		}

		/// <summary>
		/// Returns null when no field has this ID, because ExecuteScalar then gives null and the
		/// as-cast passes it through.
		/// </summary>
		public static string GetFieldNameById(int fieldId)
		{
			var cmd = DBUtils.GetNewCommandObject();
			cmd.Connection.Open();
			cmd.CommandText = string.Format("SELECT FieldName FROM crmCustomFields WHERE FieldID={0}", fieldId);
			object result = cmd.ExecuteScalar();
			cmd.Connection.Close();
			return result as string;
		}

		public static string GetFieldOptionValue(int optionId)
		{
			var cmd = DBUtils.GetNewCommandObject();
			cmd.Connection.Open();
			cmd.CommandText = string.Format("SELECT OptionValue FROM crmCustomFieldOptions WHERE OptionID={0}", optionId);
			object result = cmd.ExecuteScalar();
			cmd.Connection.Close();
			// Null when no option has this ID; a DBNull value becomes an empty string through
			// ToString.
			return result == null ? null : result.ToString();
		}

		public static int AddField(string fieldName, CustomFieldType fieldType, 
			int instanceId, bool mandatory, int orderByNumber, 
			bool usedForCompanies, bool usedForContacts, bool usedForProjects)
		{
			var cmd = DBUtils.GetNewCommandObject();
			cmd.Connection.Open();
			cmd.CommandText = @"INSERT INTO crmCustomFields (InstanceID, Type, FieldName, Mandatory, OrderByNumber, UsedForCompanies, UsedForContacts, UsedForProjects)
				VALUES (@InstanceID, @Type, @FieldName, @Mandatory, @OrderByNumber, @UsedForCompanies, @UsedForContacts, @UsedForProjects)
				SELECT @@IDENTITY";
			cmd.Parameters.AddWithValue("@InstanceID", instanceId);
			// The Type column holds the enum's numeric value; GetFieldType and the render and
			// read-back methods cast it back with Convert.ToInt32.
			cmd.Parameters.AddWithValue("@Type", fieldType);
			cmd.Parameters.AddWithValue("@FieldName", fieldName);
			cmd.Parameters.AddWithValue("@Mandatory", mandatory);
			cmd.Parameters.AddWithValue("@OrderByNumber", orderByNumber);
			cmd.Parameters.AddWithValue("@UsedForCompanies", usedForCompanies);
			cmd.Parameters.AddWithValue("@UsedForContacts", usedForContacts);
			cmd.Parameters.AddWithValue("@UsedForProjects", usedForProjects);
			object result = cmd.ExecuteScalar();
			cmd.Connection.Close();
			// @@IDENTITY comes back as a decimal, so it is converted to int.
			return Convert.ToInt32(result);
			
		}

		/// <summary>
		/// Option IDs created here serve as the values of drop-down options and as the stored
		/// values of SelectionCombo fields.
		/// </summary>
		public static void AddFieldOption(int fieldId, string optionText)
		{
			var cmd = DBUtils.GetNewCommandObject();
			cmd.Connection.Open();
			cmd.CommandText = @"INSERT INTO crmCustomFieldOptions (FieldID, OptionValue) VALUES (@FieldID, @OptionValue)";
			cmd.Parameters.AddWithValue("@FieldID", fieldId);
			cmd.Parameters.AddWithValue("@OptionValue", optionText);
			cmd.ExecuteNonQuery();
			cmd.Connection.Close();
		}

		public static void DeleteFieldOption(int optionId)
		{
			var cmd = DBUtils.GetNewCommandObject();
			cmd.Connection.Open();
			cmd.CommandText = "DELETE FROM crmCustomFieldOptions WHERE OptionID=" + optionId;
			cmd.ExecuteNonQuery();
			cmd.Connection.Close();
		}

		/// <summary>
		/// Deletes the field's options and its values in all three value tables before deleting the
		/// definition row, so no option or value rows are left holding this FieldID.
		/// </summary>
		public static void DeleteField(int fieldId)
		{
			using (var cmd = DBUtils.GetNewCommandObject())
			using (cmd.Connection)
			{
				cmd.Connection.Open();
				cmd.CommandText = "DELETE FROM crmCustomFieldOptions WHERE FieldID=" + fieldId;
				cmd.ExecuteNonQuery();
				cmd.CommandText = "DELETE FROM crmCustomFieldCompanyValues WHERE FieldID=" + fieldId;
				cmd.ExecuteNonQuery();
				cmd.CommandText = "DELETE FROM crmCustomFieldContactValues WHERE FieldID=" + fieldId;
				cmd.ExecuteNonQuery();
				cmd.CommandText = "DELETE FROM crmCustomFieldProjectValues WHERE FieldID=" + fieldId;
				cmd.ExecuteNonQuery();
				cmd.CommandText = "DELETE FROM crmCustomFields WHERE FieldID=" + fieldId;
				cmd.ExecuteNonQuery();
				cmd.Connection.Close();
			}
		}

		/// <summary>
		/// Options are sorted by their text, which sets the order in rendered drop-downs.
		/// </summary>
		public static DataTable GetFieldOptions(int fieldId)
		{
			var cmd = DBUtils.GetNewCommandObject();
			cmd.Connection.Open();
			cmd.CommandText = "SELECT OptionID, OptionValue FROM crmCustomFieldOptions WHERE FieldID=" + fieldId + " ORDER BY OptionValue";
			var resultTable = new DataTable();
			var dr = cmd.ExecuteReader();
			resultTable.Load(dr);
			dr.Close();
			cmd.Connection.Close();
			return resultTable;
		}

		/// <summary>
		/// Passing null makes the private overload open and close its own connection.
		/// </summary>
		public static CustomFieldType GetFieldType(int fieldId)
		{
			return GetFieldType(fieldId, null);
		}

		/// <summary>
		/// Shares the caller's command when one is given. openedHere records whether this method
		/// opened the connection, so it closes only a connection it opened and leaves
		/// SetFieldValue's connection open for the statements that follow.
		/// </summary>
		private static CustomFieldType GetFieldType(int fieldId, SqlCommand cmd)
		{
			if(cmd == null)
				cmd = DBUtils.GetNewCommandObject();
			var openedHere = cmd.Connection.State != ConnectionState.Open;

			if(openedHere)
				cmd.Connection.Open();
			cmd.CommandText = "SELECT Type FROM crmCustomFields WHERE FieldID=" + fieldId;
			// Convert.ToInt32 turns a null scalar into 0, so an unknown field ID yields the enum
			// value 0 instead of throwing.
			int result = Convert.ToInt32(cmd.ExecuteScalar());

			if(openedHere)
				cmd.Connection.Close();
			return (CustomFieldType)result;
		}

		/// <summary>
		/// Every field of the instance, whatever its usage flags.
		/// </summary>
		public static DataTable GetFields(int instanceId)
		{
			var cmd = DBUtils.GetNewCommandObject();
			cmd.Connection.Open();
			cmd.CommandText = "SELECT * FROM crmCustomFields WHERE InstanceID=" + instanceId;
			cmd.CommandText += " ORDER BY crmCustomFields.OrderByNumber";
			var dr = cmd.ExecuteReader();
			var resultTable = new DataTable();
			resultTable.Load(dr);
			dr.Close();
			cmd.Connection.Close();
			return resultTable;
		}

		/// <summary>
		/// Each true flag adds its own AND condition, so several true flags require a field to
		/// carry all of them; for example, companies and contacts both true returns only fields
		/// used for both. All false returns every field of the instance.
		/// </summary>
		public static DataTable GetFieldsForCompaniesOrContacts(int instanceId, bool usedForCompanies, bool usedForContacts, bool usedForProjects)
		{
			var cmd = DBUtils.GetNewCommandObject();
			cmd.Connection.Open();
			cmd.CommandText = "SELECT * FROM crmCustomFields WHERE InstanceID=" + instanceId;
			if(usedForCompanies)
				cmd.CommandText += " AND UsedForCompanies=1 ";
			if (usedForContacts)
				cmd.CommandText += " AND UsedForContacts=1 ";
			if(usedForProjects)
				cmd.CommandText += " AND UsedForProjects=1 ";
			cmd.CommandText += " ORDER BY crmCustomFields.OrderByNumber";
			var dr = cmd.ExecuteReader();
			var resultTable = new DataTable();
			resultTable.Load(dr);
			dr.Close();
			cmd.Connection.Close();
			return resultTable;
		}

		/// <summary>
		/// Builds the HTML input for one field. The type and ID arrive as objects, such as DataRow
		/// cells, and the type is converted with Convert.ToInt32. A type the switch does not list
		/// produces an empty string.
		/// </summary>
		public static string RenderCustomFieldInput(object fieldType, object fieldId, object value, 
			bool showEmptyOptionForDropDowns, bool showDateRangeInsteadOfSingle = false)
		{
			StringBuilder res = new StringBuilder();
			CustomFieldType type = (CustomFieldType)Convert.ToInt32(fieldType);
			switch(type)
			{
				case CustomFieldType.Text:
					res.Append("<input type=\"text\" name=\"CustomFieldValue" + fieldId + "\" id=\"CustomFieldValue" + fieldId + "\" ");
                    // The text value is attribute-encoded, so quotes in stored text can't break
                    // out of the value attribute.
                    if(value!=null)
                        res.Append(" value=\"" + HttpUtility.HtmlAttributeEncode(value.ToString()) + "\" ") ;
                    res.Append("/>");
					break;
				case CustomFieldType.Date:
					// Range mode writes two inputs named CustomFieldValueFrom{id} and
					// CustomFieldValueTo{id}; ReadCustomFieldsFromPostBack turns these into a
					// DateRange. Both inputs are pre-filled with the same single value.
					if(showDateRangeInsteadOfSingle)
					{
						res.Append("<span style='white-space:nowrap'>");
						res.Append("from: <input type=\"text\" name=\"CustomFieldValueFrom" + fieldId + "\" id=\"CustomFieldValueFrom" + fieldId + "\" class=\"datepick\" ");
						// Null, DBNull and empty text leave the input blank; any other value is
						// written as yyyy-MM-dd.
						if(value != null && !(value is DBNull) && value.ToString()!="")
							res.Append(" value=\"" + Convert.ToDateTime(value).ToString("yyyy-MM-dd") + "\" ");             
						res.Append("/>");
						res.Append(" to: <input type=\"text\" name=\"CustomFieldValueTo" + fieldId + "\" id=\"CustomFieldValueTo" + fieldId + "\" class=\"datepick\" ");
						if(value != null && !(value is DBNull) && value.ToString()!="")
							res.Append(" value=\"" + Convert.ToDateTime(value).ToString("yyyy-MM-dd") + "\" ");             
						res.Append("/>");
						res.Append("</span>");
					}else
					{
						res.Append("<input type=\"text\" name=\"CustomFieldValue" + fieldId + "\" id=\"CustomFieldValue" + fieldId + "\" class=\"datepick\" ");
						if(value != null && !(value is DBNull) && value.ToString()!="")
							res.Append(" value=\"" + Convert.ToDateTime(value).ToString("yyyy-MM-dd") + "\" ");             
						res.Append("/>");
					}
					break;
				case CustomFieldType.SelectionCombo:
					res.Append("<select name=\"CustomFieldValue" + fieldId + "\" id=\"CustomFieldValue" + fieldId + "\" >");
					// The empty option posts "", which ReadCustomFieldsFromPostBack fails to parse
					// and so turns into null.
					if(showEmptyOptionForDropDowns)
						res.Append("<option value=\"\"></option>");
					foreach(DataRow row in GetFieldOptions(Convert.ToInt32(fieldId)).Rows)
					{
						res.Append("<option value=\"");
						res.Append(row["OptionID"]);
						res.Append("\" ");
						// Compares as strings, so the current value may be an int or the option ID
						// as text.
						if(value!=null && row["OptionID"].ToString() == value.ToString())
							res.Append(" selected=\"selected\" ");
						res.Append("/>");
						res.Append(HttpUtility.HtmlEncode(Convert.ToString(row["OptionValue"])));
						res.Append("</option>");
					}
					res.Append("</select>");
					break;
			}
			return res.ToString();
		}

		/// <summary>
		/// Maps each FieldID of the current instance to a value taken from the posted form. Date
		/// fields become a DateTime from the single input, or a DateRange from the From/To pair;
		/// SelectionCombo fields become an int option ID; Text stays a string. Any parse failure
		/// turns the value into null. Null and empty values are left out unless includeEmptyValues
		/// is set.
		/// </summary>
		public static Dictionary<int, object> ReadCustomFieldsFromPostBack(HttpContext context, bool includeEmptyValues = false)
		{
			if(context == null || context.Request == null)
				return new Dictionary<int, object>(0);
			var fields = GetFields(NorviNix.Instance.CurrentInstanceID);
			var res = new Dictionary<int, object>(fields.Rows.Count);
			foreach(DataRow row in fields.Rows)
			{
				CustomFieldType fieldType = (CustomFieldType)Convert.ToInt32(row["Type"]);
				int fieldId = Convert.ToInt32(row["FieldID"]);
				object value = context.Request.Form["CustomFieldValue" + fieldId];
				switch(fieldType)
				{
					case CustomFieldType.Date:
						try
						{
							// DateTime.Parse throws on blank or invalid text, such as the ""
							// posted by an empty single-date input; the catch below turns that
							// into null.
							if (value != null)
								value = DateTime.Parse((string)value);
							else if(!string.IsNullOrEmpty(context.Request.Form["CustomFieldValueFrom" + fieldId])
								|| !string.IsNullOrEmpty(context.Request.Form["CustomFieldValueTo" + fieldId]))
							{
								DateTime fromDate;
								// A missing or invalid end widens the range. For example, only a
								// valid From date gives To = DateTime.MaxValue, an open-ended
								// range.
								if (!DateTime.TryParse(context.Request.Form["CustomFieldValueFrom" + fieldId], out fromDate))
									fromDate = DateTime.MinValue;
								DateTime toDate;
								if (!DateTime.TryParse(context.Request.Form["CustomFieldValueTo" + fieldId], out toDate))
									toDate = DateTime.MaxValue;
								value = new DateRange(){From = fromDate, To = toDate};
							}
						}catch{value = null;}
						break;
					case CustomFieldType.SelectionCombo:
						// A missing input makes the value null, and Int32.Parse(null) throws; an
						// empty selection throws on "". Both cases end as null.
						try{value = Int32.Parse((string)value);}catch{value=null;}
						break;
				}
				// A DateRange always has non-empty ToString text, so once built it is always kept.
				if((value!=null && value.ToString()!="") || includeEmptyValues)
					res.Add(fieldId, value);
			}
			return res;
		}

		/// <summary>
		/// Turns a stored value into display text. Null and DBNull give "". A SelectionCombo value
		/// is looked up as an option ID and gives null if that option no longer exists. A Date
		/// value is formatted as the current culture's short date.
		/// </summary>
		public static string GetCustomFieldValue(object fieldId, object fieldType, object fieldValue)
		{
			if(fieldValue == null || fieldValue is DBNull)
				return "";
			string str = "";
			CustomFieldType type = (CustomFieldType)Convert.ToInt32(fieldType);
			if(type == CustomFieldType.SelectionCombo)
				str = GetFieldOptionValue(Convert.ToInt32(fieldValue));
			else if(type == CustomFieldType.Date)
				str = Convert.ToDateTime(fieldValue).ToShortDateString();
			else 
				str = fieldValue.ToString();
			return str;
		}
	}
}
