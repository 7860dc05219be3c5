using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Specialized;
using System.Data.OleDb;

namespace DAL
{
	/// <summary>
	/// Sql Server Data access Tier
	/// </summary>
    public class MSDataTier
	{
        /// <summary>
        /// Errors are reported through the out string parameter rather than thrown, except where
        /// Open or BeginTransaction sits outside the try block.
        /// </summary>
        public string Err;
        
        /// <summary>
        /// Shared by ExecuteDataReader, GetExecuteScalar and closeconnection, so one instance
        /// should not run these at the same time. The other methods open their own local
        /// connection.
        /// </summary>
        private SqlConnection conSQL = new SqlConnection();  // make a SQL connection object
        private string connString;  // null: the session's database (AppManager.ConnectionString), read when the connection opens
        private string ConnString { get { return connString ?? EasyPay.AppManager.ConnectionString; } set { connString = value; } }
        
       
		/// <summary>
		/// Using the default initialization
		/// </summary>
        public MSDataTier()
		{
		}

		/// <summary>
		/// Using the initialization with the connection string, in order to utilize different connection string.
		/// </summary>
		/// <param name="cString"></param>
        public MSDataTier(string cString)
		{
			ConnString = cString;
		}

		/// <summary>
		/// this is the destructor for the object, it would be called when the object is destroyed.
		/// </summary>
        ~MSDataTier()
		{
			if (conSQL.State != System.Data.ConnectionState.Closed || conSQL.State != System.Data.ConnectionState.Broken)
				conSQL.Close();
		}		
		/// <summary>
		/// This function would return the SqlDatareader according to a specific sql command
		/// </summary>
		/// <param name="strsql"></param>
		/// <param name="s"></param>
		/// <returns></returns>
        public SqlDataReader ExecuteDataReader(string strsql, out string s)
		{			
			// The connection stays open for the returned reader. ExecuteReader is not given
			// CommandBehavior.CloseConnection, so the caller must call closeconnection when it is
			// done. On failure this returns null and the message is in s.
			SqlCommand cmdSQL = new SqlCommand();
			s = "";

            
			try
			{
				if(ConnString =="")
				{
					ConnString = "";
				}
				conSQL.ConnectionString = ConnString;				

				conSQL.Open();  // open the connection
				cmdSQL.Connection = conSQL;  // link over the connection object
                // CommandTimeout is in seconds: 30000 is about 8.3 hours.
                cmdSQL.CommandTimeout = 30000;
				cmdSQL.CommandType = CommandType.Text;  // set the command type to Text, cause the query will be a text type query
				cmdSQL.CommandText = strsql;  // set the command text
				return cmdSQL.ExecuteReader();
			}
			catch(Exception exp)
			{
				s = exp.Message.ToString(); 
				if (cmdSQL.Connection != null)
					conSQL.Close();  // opened here, and no reader holds it
				return null; 
			}
			finally
			{
				
			}
		}

		/// <summary>
		/// This method returns a DataSet Object according to the specified sql command
		/// </summary>
		/// <param name="strsql"></param>
		/// <param name="s"></param>
		/// <returns></returns>
        public DataSet ExecuteDataSet(string strsql, out string s)
		{
            
			// This local connection hides the shared field, so this method never touches the
			// connection used by ExecuteDataReader.
			SqlConnection conSQL= new SqlConnection();
			
			SqlCommand cmdSQL = new SqlCommand();
			SqlDataAdapter sqlda;
			DataSet ds = new DataSet();
            
			s = "";
			
			try
			{
				if(ConnString =="")
				{
					ConnString = "";
				}
				
				conSQL.ConnectionString = ConnString;
				
				conSQL.Open();
				cmdSQL.Connection = conSQL;
				cmdSQL.CommandType = CommandType.Text;
				cmdSQL.CommandText = strsql;
                // 300000 seconds is about 83 hours.
                cmdSQL.CommandTimeout = 300000;

                sqlda = new SqlDataAdapter(cmdSQL);
                // With constraints off, filling tables that have duplicate keys or nulls does not
                // raise ConstraintException.
                ds.EnforceConstraints = false;
                sqlda.Fill(ds);
                
                // The finally block closes the connection before the caller gets the DataSet,
                // which is disconnected and needs no open connection.
                return ds;
                
               
			}
			
			catch (Exception exp)
			{

				s = exp.Message.ToString();
				return null;
			}
			finally
			{

                if (conSQL.State == System.Data.ConnectionState.Open)
                    conSQL.Close();
				
			}			

            
		}

		/// <summary>
		///  This method returns a DataTable Object according to the specified sql command
		/// </summary>
		/// <param name="strsql"></param>
		/// <param name="s"></param>
		/// <returns></returns>
        public DataTable ExecuteDataTable(string strsql, out string s)
		{
            
			SqlConnection conSQL= new SqlConnection();
            
            
            
			SqlCommand cmdSQL = new SqlCommand();
			SqlDataAdapter sqlda;
			DataTable dt = new DataTable();
            
			s = "";
			
			try
			{
				if(ConnString =="")
				{
					ConnString = "";
				}
				
				conSQL.ConnectionString = ConnString;
				
				conSQL.Open();
				cmdSQL.Connection = conSQL;
				cmdSQL.CommandType = CommandType.Text;
				cmdSQL.CommandText = strsql;
				cmdSQL.CommandTimeout = 30000;

                sqlda = new SqlDataAdapter(cmdSQL);
                sqlda.Fill(dt);
                
                return dt;
                
               
			}
			
			catch (Exception exp)
			{

				s = exp.Message.ToString();
				return null;
			}
			finally
			{

				if (conSQL.State==ConnectionState.Open)
					conSQL.Close();
			}			

            
		}

		/// <summary>
		/// This method fill the source dataset according to the specified sql command, similar yo Fill function of DataAdaptor
		/// </summary>
		/// <param name="dataset"></param>
		/// <param name="strsql"></param>
		/// <param name="s"></param>
        public void FillDataset(DataSet dataset, string strsql, out string s, params string[] DataSetTables)
		{
            
			SqlConnection conSQL= new SqlConnection();
            
			
			SqlCommand cmdSQL = new SqlCommand();
			s = "";

			try
			{
				if(ConnString =="")
				{
					ConnString = "";
				}
				conSQL.ConnectionString = ConnString;
				conSQL.Open();
				cmdSQL.Connection = conSQL;
				cmdSQL.CommandType = CommandType.Text;
				cmdSQL.CommandText = strsql;
				cmdSQL.CommandTimeout=30000;
								
				
				SqlDataAdapter sqlda = new SqlDataAdapter(cmdSQL);
				
				for(int i =0; i < DataSetTables.Length; i++)
				{
					// Fill names its result sets "Table", "Table1", "Table2" and so on. For
					// example, {"A","B"} maps Table to A and Table1 to B. Any further result sets
					// keep their default names.
					sqlda.TableMappings.Add("Table" + (i == 0 ? "" : i.ToString()), DataSetTables[i]);
				}
                
                
				sqlda.Fill(dataset);
			}
			catch (Exception exp)
			{

				// Not rethrown, so the dataset may be partly filled when s is set.
				s = exp.Message.ToString();
				
			}
			finally
			{

				if (conSQL.State==ConnectionState.Open)
					conSQL.Close();
			}			

		}

		/// <summary>
		/// This methods check if any exception occured, it would rollback transaction 
		/// if any exception occurred, and commit the transaction otherwise
		/// </summary>
		/// <param name="strsql"></param>
		/// <param name="s"></param>
		/// <returns></returns>
        public int UpdateDB(string strsql, out string s)
		{
			// Open and BeginTransaction are outside the try block, so connection failures throw to
			// the caller instead of returning -1.
			SqlConnection conSQL = new SqlConnection();
			SqlCommand cmdSQL = new SqlCommand();

			s = "";
			if(ConnString =="")
			{
				ConnString = "";
			}
			
			conSQL.ConnectionString = ConnString;
			cmdSQL.Connection = conSQL;
			cmdSQL.CommandText = strsql;
			cmdSQL.CommandTimeout = 30000;
			
			conSQL.Open();
            
			SqlTransaction transaction = conSQL.BeginTransaction(IsolationLevel.Serializable);

			cmdSQL.Transaction = transaction;
			try
			{
				// Rows affected. ExecuteNonQuery also returns -1 when no count is reported, for
				// example with SET NOCOUNT ON or DDL, and that looks the same as the failure
				// value.
				int retvalue = cmdSQL.ExecuteNonQuery();
				transaction.Commit();

				return retvalue;
			}
			catch (Exception exp)
			{

				s=exp.Message.ToString();
				transaction.Rollback();
				if(transaction.Connection != null)
					if(transaction.Connection.State != System.Data.ConnectionState.Closed || transaction.Connection.State != System.Data.ConnectionState.Broken)
						transaction.Connection.Close();
	
				return -1;				
			}
			finally
			{
				if(conSQL.State ==ConnectionState.Open)
				{
					conSQL.Close();
				}
			}
		}

        /// <summary>
        /// Behaves like UpdateDB(strsql, out s), except the timeout is 300 seconds.
        /// </summary>
        public int UpdateDB(string strsql, out string s,string db)
        {
            SqlConnection conSQL = new SqlConnection();
            SqlCommand cmdSQL = new SqlCommand();

            s = "";
            if (ConnString == "")
            {
                ConnString = "";
            }

            conSQL.ConnectionString = ConnString;
            cmdSQL.Connection = conSQL;
            cmdSQL.CommandText = strsql;
            cmdSQL.CommandTimeout = 300;

            conSQL.Open();

            SqlTransaction transaction = conSQL.BeginTransaction(IsolationLevel.Serializable);

            cmdSQL.Transaction = transaction;
            try
            {
                int retvalue = cmdSQL.ExecuteNonQuery();
                transaction.Commit();

                return retvalue;
            }
            catch (Exception exp)
            {

                s = exp.Message.ToString();
                transaction.Rollback();
                if (transaction.Connection != null)
                    if (transaction.Connection.State != System.Data.ConnectionState.Closed || transaction.Connection.State != System.Data.ConnectionState.Broken)
                        transaction.Connection.Close();

                return -1;
            }
            finally
            {
                if (conSQL.State == ConnectionState.Open)
                {
                    conSQL.Close();
                }
            }
        }
        public int ParamaterizedUpdateDB(string strsql, out string s, DataTable dt, string colParameterName, string colValueName)
        {
            SqlConnection conSQL = new SqlConnection();
            SqlCommand cmdSQL = new SqlCommand();

            s = "";
            if (ConnString == "")
            {
                ConnString = "";
            }

            conSQL.ConnectionString = ConnString;
            cmdSQL.Connection = conSQL;
            cmdSQL.CommandText = strsql;
            cmdSQL.CommandTimeout = 30000;

            conSQL.Open();

            SqlTransaction transaction = conSQL.BeginTransaction(IsolationLevel.Serializable);

            cmdSQL.Transaction = transaction;
            try
            {
                for (int chk = 0; chk < dt.Rows.Count; chk++)
                {
                    // One parameter per row: the name comes from colParameterName and the value
                    // from colValueName. Names must match the placeholders in strsql, and a
                    // repeated name makes the execute fail.
                    cmdSQL.Parameters.AddWithValue(Convert.ToString(dt.Rows[chk][colParameterName]), dt.Rows[chk][colValueName]);
                }

                int retvalue = cmdSQL.ExecuteNonQuery();
                transaction.Commit();

                return retvalue;
            }
            catch (Exception exp)
            {

                s = exp.Message.ToString();
                transaction.Rollback();
                if (transaction.Connection != null)
                    if (transaction.Connection.State != System.Data.ConnectionState.Closed || transaction.Connection.State != System.Data.ConnectionState.Broken)
                        transaction.Connection.Close();

                return -1;
            }
            finally
            {
                if (conSQL.State == ConnectionState.Open)
                {
                    conSQL.Close();
                }
            }
        }
        public int ParamaterizedUpdateDB(string strsql, out string s, params object[] parameters)
        {
            SqlConnection conSQL = new SqlConnection();
            SqlCommand cmdSQL = new SqlCommand();

            s = "";
            if (ConnString == "")
            {
                ConnString = "";
            }

            conSQL.ConnectionString = ConnString;
            cmdSQL.Connection = conSQL;
            cmdSQL.CommandText = strsql;
            cmdSQL.CommandTimeout = 30000;

            conSQL.Open();

            SqlTransaction transaction = conSQL.BeginTransaction(IsolationLevel.Serializable);

            cmdSQL.Transaction = transaction;
            try
            {
                int i = 0;
                // Pairs of name and value. For example, {"@id", 5, "@name", "x"} adds two
                // parameters. With an odd length, integer division drops the last element.
                for (int chk = 0; chk < (parameters.Length / 2); chk++)
                {
                    cmdSQL.Parameters.AddWithValue(Convert.ToString(parameters[i]), parameters[i + 1]);
                    i = i + 2;
                }

                int retvalue = cmdSQL.ExecuteNonQuery();
                transaction.Commit();

                return retvalue;
            }
            catch (Exception exp)
            {

                s = exp.Message.ToString();
                transaction.Rollback();
                if (transaction.Connection != null)
                    if (transaction.Connection.State != System.Data.ConnectionState.Closed || transaction.Connection.State != System.Data.ConnectionState.Broken)
                        transaction.Connection.Close();

                return -1;
            }
            finally
            {
                if (conSQL.State == ConnectionState.Open)
                {
                    conSQL.Close();
                }
            }
        }
		public string GetCsvResult(string strsql, bool newline, bool numbering, string separator, out string s)
		{
			string retValue = "";

			s = "";
			int i =0;
			// If the reader failed, dr is null and dr.HasRows throws. The catch below then keeps
			// the reader's message already in s. Only the first column of each row is read.
			SqlDataReader dr = ExecuteDataReader(strsql, out s);
			try
			{
				if(dr.HasRows)
				{
					while(dr.Read())
					{
						i++;
						if(newline)
							if(numbering)
								retValue = retValue + "(" + i.ToString() + ") " + dr[0].ToString() + "\n";
							else
								retValue = retValue + dr[0].ToString() + "\n";
						else
							if(numbering)
							retValue = retValue + "(" + i.ToString() + ") " + dr[0].ToString() + separator;
						else
							retValue = retValue + dr[0].ToString() + separator;
					}
				}
			}
			catch(Exception exp)
			{
				string ss = exp.ToString();
				if (s == "")
					s = exp.Message;
			}
			finally
			{
                // Closes the shared connection that ExecuteDataReader left open.
                closeconnection();
			}

			// Removes the trailing newline or separator. Rows "a" and "b" with numbering and
			// separator ", " give "(1) a, (2) b".
			if(retValue.Length>1)
			{
				if(newline)
					retValue = retValue.Substring(0 , retValue.Length - 1);
				else
					retValue = retValue.Substring(0 , retValue.Length - separator.Length);

			}
			
			return retValue;
		}

		/// <summary>
		/// This method should be used when stored procedure uses nvarchar or 
		/// nchar data type columns. It takes a HashTable of column names and 
		/// values as an input parameter to the method. 3rd argument is 
		/// name of the stored procedure that will be executed. out 
		/// parameter "s" will hold the error message in case of update failure.
		/// Method returns -1 if any error occurs in UpdateDb stored procedure.
		/// </summary>
		/// <param name="hsh"></param>
		/// <param name="hshType"></param>
		/// <param name="sp_name"></param>
		/// <param name="s"></param>
		/// <returns></returns>
        public int UpdateDB(HybridDictionary hsh, HybridDictionary hshType, string sp_name, out string s)
		{
			SqlConnection conSQL= new SqlConnection();
			SqlCommand cmdSQL = new SqlCommand();

			s = "";
			if(ConnString =="")
			{
				ConnString = "";
			}			
			
			conSQL.ConnectionString = ConnString;
			
			conSQL.Open();
			
			cmdSQL.Connection = conSQL;
			cmdSQL.CommandType = CommandType.StoredProcedure;
			cmdSQL.CommandTimeout = 30000;
			cmdSQL.CommandText = sp_name;

			// ReadCommitted here, unlike the Serializable transactions used by the SQL-text
			// overloads.
			SqlTransaction transaction = conSQL.BeginTransaction(IsolationLevel.ReadCommitted);
			cmdSQL.Transaction = transaction;
			try
			{
				foreach(DictionaryEntry de in hsh)
				{		
					if(de.Value != null)
					{
						// Every key in hsh needs a SqlDbType under the same key in hshType. A
						// missing entry unboxes null and throws, which rolls back and returns -1.
						// Null values are sent as DBNull.
						cmdSQL.Parameters.Add(de.Key.ToString(), (SqlDbType)hshType[de.Key.ToString()]).Value = de.Value;
					}
					else
					{
						cmdSQL.Parameters.Add(de.Key.ToString(), (SqlDbType)hshType[de.Key.ToString()]).Value = DBNull.Value;	
					}
				}
				
				int retvalue = cmdSQL.ExecuteNonQuery();
				transaction.Commit();
				return retvalue;
			}
			catch(Exception exp)
			{
				s=exp.Message.ToString();
				transaction.Rollback();
			
				return -1;				
			}
			finally
			{
				if(conSQL.State ==ConnectionState.Open)
				{
					conSQL.Close();
				}
			}
		}

		/// <summary>
		/// This method should be used when stored procedure does not use nvarchar or 
		/// nchar data type columns That means all column data type of table matches 
		/// with c# (.NET) data type. It takes a HashTable of column names and 
		/// values as an input parameter to the method. 2nd argument is 
		/// name of the stored procedure that will be executed. out 
		/// parameter "s" will hold the error message in case of update failure.
		/// Method returns -1 if any error occurs in UpdateDb stored procedure.
		/// </summary>
		/// <param name="hsh"></param>
		/// <param name="sp_name"></param>
		/// <param name="s"></param>
		/// <returns></returns>
        public int UpdateDB(HybridDictionary hsh, string sp_name, out string s)
		{
			SqlConnection conSQL= new SqlConnection();
			SqlCommand cmdSQL = new SqlCommand();

			s = "";
			if(ConnString =="")
			{
				ConnString = "";
			}			
			
			conSQL.ConnectionString = ConnString;
			
			conSQL.Open();
			
			cmdSQL.Connection = conSQL;
			cmdSQL.CommandType = CommandType.StoredProcedure;
			cmdSQL.CommandTimeout = 30000;
			cmdSQL.CommandText = sp_name;

			SqlTransaction transaction = conSQL.BeginTransaction(IsolationLevel.ReadCommitted);
			cmdSQL.Transaction = transaction;
			try
			{
				foreach(DictionaryEntry de in hsh)
				{		
					// Values are sent as strings, so SQL Server converts them to the parameter
					// types. A null value is sent as DBNull.
					if(de.Value != null)
						cmdSQL.Parameters.AddWithValue(de.Key.ToString(), de.Value.ToString());
					else
						cmdSQL.Parameters.AddWithValue(de.Key.ToString(), DBNull.Value);	
				}
				
				int retvalue = cmdSQL.ExecuteNonQuery();
				transaction.Commit();
				return retvalue;
			}
			catch(Exception exp)
			{
				s=exp.Message.ToString();
				transaction.Rollback();
			
				return -1;				
			}
			finally
			{
				if(conSQL.State ==ConnectionState.Open)
				{
					conSQL.Close();
				}
			}
		}
        /// <summary>
        /// Uses the shared connection and closes it in finally. The result is null both on error
        /// and when no rows come back, and DBNull when the first column is NULL.
        /// </summary>
        public Object GetExecuteScalar(string strsql, out string s)
        {
            SqlCommand cmdSQL = new SqlCommand();

            s = "";
            try
            {
                if (ConnString == "")
                {
                    ConnString = "";
                }
                conSQL.ConnectionString = ConnString;

                conSQL.Open();  // open the connection
                cmdSQL.Connection = conSQL;  // link over the connection object
                cmdSQL.CommandText = strsql;  // set the command text
                cmdSQL.CommandTimeout = 30000;

                object value = cmdSQL.ExecuteScalar();
               
                return value;
            }
            catch (Exception exp)
            {
                s = exp.Message.ToString();
                return null;
            }
            finally
            {
                if (conSQL.State == ConnectionState.Open)
                    conSQL.Close();  // close the DB connection
            }
        }
        /// <summary>
        /// Returns "" when there are no rows. A NULL also gives "", because DBNull converts to an
        /// empty string. The result is null only on error, with the message in s.
        /// </summary>
        public string GetExecuteScalar(string strsql,string tmp,out string s)
        {
            
			SqlCommand cmdSQL = new SqlCommand();

			s = "";
			try
			{
				if(ConnString =="")
				{
				}
				conSQL.ConnectionString = ConnString;
				
				conSQL.Open();  // open the connection
				cmdSQL.Connection = conSQL;  // link over the connection object
				cmdSQL.CommandText = strsql;  // set the command text
                cmdSQL.CommandTimeout = 30000;

                object value = cmdSQL.ExecuteScalar();
                if (value != null)
                    return value.ToString();
                else
                    return "";

			}
			catch(Exception exp)
			{
				s = exp.Message.ToString(); 
				return null; 
			}

			finally
			{
				if (conSQL.State==ConnectionState.Open)
					conSQL.Close();  // close the DB connection
			}
			
		}

		/// <summary>
		/// Close the current connection, if it is open
		/// </summary>
		public void closeconnection()
		{
			// Closing a connection that is already closed has no effect, so this can be called
			// more than once.
			if(conSQL.State != System.Data.ConnectionState.Closed || conSQL.State != System.Data.ConnectionState.Broken)
				conSQL.Close();
		}
	}
}
