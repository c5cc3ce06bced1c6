/*
 * Gives data-access subclasses a helper that opens a SQL Server connection, passes it with
 * optional parameters to a callback, and returns the callback's result.
 */
using System.Data.SqlClient;
using log4net;

namespace MelbeMex.Sys.Data
{
  public class BaseDao
  {
    protected delegate object PopulateDataDelegate(SqlConnection connection, object[] parameters);

    /// <summary>
    /// A failed Open propagates with nothing to close; after it, the connection closes even if the
    /// callback throws.
    /// </summary>
    protected object PopulateDataWithConnection(string connectionString, PopulateDataDelegate callback, object[] parameters)
    {
      object response = null;
      SqlConnection connection = new SqlConnection(connectionString);

      connection.Open();
      try
      {
        if (callback != null)
        {
          response = callback(connection, parameters);
        }
      }
      finally
      {
        connection.Close();
      }

      return response;
    }

    protected object PopulateDataWithConnection(string connectionString, PopulateDataDelegate callback)
    {
      return PopulateDataWithConnection(connectionString, callback, null);
    }


    public BaseDao()
    {
    }
  }
}
