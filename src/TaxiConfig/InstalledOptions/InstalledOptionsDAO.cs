/*
 * Reads an installed option's enabled state and its XML settings from the database named by the
 * "System" DSN. Each public method packs the option into a one-element array and hands one of the
 * Process methods to PopulateDataWithConnection, which calls that method with a connection and
 * those parameters.
 */
using System;
using System.Data.SqlClient;
using System.Data;

using MelbeMex.Sys.Data;

namespace MelbeMex.Sys.TaxiConfig.InstalledOptions
{
	public class InstalledOptionsDAO : BaseDao
	{
		private Config _config;

		public InstalledOptionsDAO()
		{
			_config = new Config();
		}


		private Object ProcessGetSettings(SqlConnection connection, Object[] parameters)
		{
			InstalledOptionSettings settings = null;

			SqlCommand cmd = new SqlCommand("usp_InstalledOptionsSettingsGet", connection);
			cmd.CommandType = CommandType.StoredProcedure;
			// The boxed option is unboxed as InstalledOptions before the int cast, so the array
			// must hold that enum type.
			cmd.Parameters.AddWithValue("@OptionID", (int)(InstalledOptions)parameters[0]);

			SqlDataReader reader = cmd.ExecuteReader();
			try
			{
				if (reader.Read())
				{
					string value = DataConvert.ToString(reader["OptionSettings"], null);
					// With no row, or a column that converts to null, the result is null rather
					// than a settings object with the default fragment.
					if (value != null) settings = new InstalledOptionSettings(value);
				}
			}
			finally
			{
				reader.Close();
			}

			return settings;
		}


		private Object ProcessGetEnabled(SqlConnection connection, Object[] parameters)
		{
			bool isEnabled = false;

			SqlCommand cmd = new SqlCommand("usp_InstalledOptionsRetrieve", connection);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.AddWithValue("@OptionID", (int)(InstalledOptions)parameters[0]);

			SqlDataReader reader = cmd.ExecuteReader();
			try
			{
				// An option counts as installed when the procedure returns at least one row; the
				// row's contents are not read.
				isEnabled = reader.Read();
			}
			finally
			{
				reader.Close();
			}

			return isEnabled;
		}


		public InstalledOptionSettings GetSettings(InstalledOptions option)
		{
			String dsn = _config.DSN("System");
			PopulateDataDelegate del = new PopulateDataDelegate(ProcessGetSettings);
			object[] parameters = new object[1];
			parameters[0] = option;
			return (InstalledOptionSettings)PopulateDataWithConnection(dsn, del, parameters);
		}


		public bool GetInstalled(InstalledOptions option)
		{
			String dsn = _config.DSN("System");
			PopulateDataDelegate del = new PopulateDataDelegate(ProcessGetEnabled);
			object[] parameters = new object[1];
			parameters[0] = option;
			return (bool)PopulateDataWithConnection(dsn, del, parameters);
		}
	}
}
