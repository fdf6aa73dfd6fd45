/*
 * Stores monitor readings and saved accumulator state in a local .mdb file through OLE DB, and
 * uses ADOX to create that file when it is missing. The constructor creates the file if needed,
 * opens one shared connection and creates any of the three tables that don't exist. Add writes one
 * reading row. SaveAccumalator and GetSavedAccumalator store and restore an accumulator as one
 * Accumulators row plus two AccData rows, keyed by type, channel and a polarized flag of 0 or 1.
 * GetWattPoints and DBBinding read ECMServerData back. Many failures are caught and reported
 * through DebugMessage and message boxes instead of being thrown.
 */
using System;
using System.Data;
using System.Data.OleDb;
using ADOX;

namespace ECMServer
{
	/// <summary>
	/// This class handles the database portion of the engager computer monitor.
	/// </summary>
	internal class ECMDatabase
	{
		#region Private Members

		/// <summary>
		/// Built in the constructor before CheckDatabaseFile runs, because ADOX Catalog.Create uses
		/// this same string to make the file.
		/// </summary>
		private string m_db_connection_str;
		/// <summary>
		/// The one connection used by every command here; it is opened in the constructor and
		/// closed only by Disconnect.
		/// </summary>
		private System.Data.OleDb.OleDbConnection m_connection;

		public delegate void DebugMessageEventHandler(object sender, DebugEventArgs e);

		/// <summary>
		/// Threshold used by SendDebug. Until the property is set it holds the enum's zero value.
		/// </summary>
		private DebugLevel m_debug_level;

		#endregion
		#region Events

		/// <summary>
		/// Handlers can only attach after the constructor returns, so messages sent during
		/// construction reach no handler and only the message boxes show those failures.
		/// </summary>
		public event DebugMessageEventHandler DebugMessage;

		#endregion

		#region Constructor

		/// <summary>
		/// Creates ECMServer.mdb when it is missing, opens it through Jet and creates any of the
		/// three tables that are missing. If the open fails, the method returns before the table
		/// checks run, and later calls to Add only log an error because the connection is not open.
		/// </summary>
		public ECMDatabase()
		{
			m_db_connection_str = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=";
			m_db_connection_str += "ECMServer.mdb";

			// The file name is relative, so File.Exists resolves it against the process's current
			// working directory. An existing file is opened as it is, and the table checks below
			// add only the tables it lacks.
			if (!System.IO.File.Exists("ECMServer.mdb"))
				CheckDatabaseFile();

			// If creation failed, Open throws here, and the constructor reports the error and
			// returns with the connection closed.
			m_connection = new OleDbConnection(m_db_connection_str);
			try
			{
				m_connection.Open();
			}
			catch(Exception e)
			{
				SendDebug("Database: Failed to open connection to database.",DebugLevel.ErrorsOnly);
				System.Windows.Forms.MessageBox.Show("Failed to open Database ecmserver.mdb. " + e.Message);
				return;
			}
			// Each check queries the schema through the open connection, so these calls must come
			// after Open. Each one handles its own table, so their order doesn't matter.
			CheckECMServerDataTable();
			CheckECMServerAccTable();
			CheckECMServerAccDataTable();
		}

		#endregion

		#region Properties

		public DebugLevel DebugLevel
		{
			get{ return m_debug_level; }
			set{ m_debug_level = value; }
		}

		#endregion

		#region Methods
		/// <summary>
		/// Disconnects from the database.
		/// </summary>
		public void Disconnect()
		{
			// After Close, Add logs a message and returns early.
			m_connection.Close();
		}

		/// <summary>
		/// Creates the database file.
		/// </summary>
		private void CheckDatabaseFile ()
		{
			// A creation failure is only reported; the constructor still goes on to try Open.
			Catalog cat = new ADOX.Catalog();
			try
			{
				cat.Create(m_db_connection_str);
			}
			catch(Exception e)
			{
				SendDebug(" Database Create Failed! " + e.Message,DebugLevel.ErrorsOnly);
				System.Windows.Forms.MessageBox.Show("Database Creation Failed.");
			}
		}


		/// <summary>
		/// Checks that the ECMServerData table exists.
		/// </summary>
		private void CheckECMServerDataTable()
		{
			// The restriction array filters by catalog, schema, table name and table type. Only
			// the type is set, so all user tables are listed and views and system tables are left
			// out.
			DataTable schemaTable = m_connection.GetOleDbSchemaTable(
				OleDbSchemaGuid.Tables,
				new Object[] {null, null, null, "TABLE"});

			// Ordinal 2 of the OLE DB TABLES schema rowset is TABLE_NAME. The match is exact and
			// case-sensitive, so a name that differs only in case counts as missing and a CREATE
			// is attempted.
			for (int index = 0; index < schemaTable.Rows.Count; index++)
				if (schemaTable.Rows[index].ItemArray[2].ToString() == "ECMServerData")
					return;
			
			// This creates 29 columns. Their names and order must match the column list, the 29
			// placeholders and parameter indexes 0 to 28 in Add.
			string command_text = "CREATE TABLE ECMServerData(";
			command_text += "[Timestamp] DateTime, ";
			command_text += "[device] Long, ";
			command_text += "[ch1watts] Long, ";
			command_text += "[ch2watts] Long, ";
			command_text += "[aux1watts] Long, ";
			command_text += "[aux2watts] Long, ";
			command_text += "[aux3watts] Long, ";
			command_text += "[aux4watts] Long, ";
			command_text += "[aux5watts] Long, ";
			command_text += "[ch1kwh] Double, ";
			command_text += "[ch2kwh] Double, ";
			command_text += "[volts] Double, ";
			command_text += "[ch1amps] Double, ";
			command_text += "[ch2amps] Double, ";
			command_text += "[ch1ws] Double, ";
			command_text += "[ch2ws] Double, ";
			command_text += "[ch1static_ws] Double, ";
			command_text += "[ch2static_ws] Double, ";
			command_text += "[seconds] Long, ";
			command_text += "[ch1polarized_ws] Double, ";
			command_text += "[ch2polarized_ws] Double, ";
			command_text += "[ch1static_polarized_ws] Double, ";
			command_text += "[ch2static_polarized_ws] Double, ";
			command_text += "[aux1ws] Long, ";
			command_text += "[aux2ws] Long, ";
			command_text += "[aux3ws] Long, ";
			command_text += "[aux4ws] Long, ";
			command_text += "[aux5ws] Long, ";
			command_text += "[aux5dc_volts] Long);";

			// A failed CREATE is reported but not thrown, so construction still completes.
			OleDbCommand command = new OleDbCommand(command_text, m_connection);
			
			try
			{
				command.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				SendDebug("Database: Failed to create ECMServerData table.",DebugLevel.ErrorsOnly);
				System.Windows.Forms.MessageBox.Show("Failed to create ECMServerData table - " + e.Message);
			}
		}


		/// <summary>
		/// Checks that the accumalator table is present.
		/// </summary>
		private void CheckECMServerAccTable()
		{
			DataTable schemaTable = m_connection.GetOleDbSchemaTable(
				OleDbSchemaGuid.Tables,
				new Object[] {null, null, null, "TABLE"});

			for (int index = 0; index < schemaTable.Rows.Count; index++)
				if (schemaTable.Rows[index].ItemArray[2].ToString() == "Accumulators")
					return;
			
			// Ordinals 2 to 6 are seconds, watts, pwatts, year and update. GetSavedAccumalator
			// reads these columns by position, so inserting a column ahead of them shifts those
			// reads.
			string command_text = "CREATE TABLE Accumulators(";
			command_text += "[type] VarChar(15), ";
			command_text += "[channel] VarChar(15), ";
			command_text += "[seconds] Long,";
			command_text += "[watts] Double,";
			command_text += "[pwatts] Double,";
			command_text += "[year] Long,";
			command_text += "[update] DateTime";
			command_text += ");";

			OleDbCommand command = new OleDbCommand(command_text, m_connection);
			try
			{
				command.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				SendDebug("Database: Failed to create Accumulators table.",DebugLevel.ErrorsOnly);
				System.Windows.Forms.MessageBox.Show("Failed to create Accumulators table - " + e.Message);
			}
		}

		/// <summary>
		/// Checks that the accumalator data table is present.
		/// </summary>
		private void CheckECMServerAccDataTable()
		{
			DataTable schemaTable = m_connection.GetOleDbSchemaTable(
				OleDbSchemaGuid.Tables,
				new Object[] {null, null, null, "TABLE"});

			for (int index = 0; index < schemaTable.Rows.Count; index++)
				if (schemaTable.Rows[index].ItemArray[2].ToString() == "AccData")
					return;
			
			// Three key columns are followed by value columns named 0 through 59, at ordinals 3 to
			// 62.
			string command_text = "CREATE TABLE AccData(";
			command_text += "[type] VarChar(15), ";
			command_text += "[channel] VarChar(15), ";
			command_text += "[polarized] Integer, ";
			// A comma follows every column except the last, so the list ends "[58] Double, [59]
			// Double" before the ");".
			for( int i = 0; i < 60; ++i )
			{
				command_text += "[" + i.ToString() + "] Double";
				if(i!= 59)
					command_text += ", ";
			}
			command_text += ");";

			OleDbCommand command = new OleDbCommand(command_text, m_connection);
			try
			{
				command.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				SendDebug("Database: Failed to create AccData table.",DebugLevel.ErrorsOnly);
				System.Windows.Forms.MessageBox.Show("Failed to create AccData table - " + e.Message);
			}
		}


		/// <summary>
		/// Adds a row to the engager computer monitor data table.
		/// </summary>
		/// <param name="data"> The ECM data to put in a new row of the database. </param>
		public void Add(ref ECMData data)
		{
			// The constructor leaves the connection closed when Open fails. This check turns that
			// case into a logged message instead of an exception.
			if(m_connection.State != ConnectionState.Open)
			{
				SendDebug("Database: database connection is not open.",DebugLevel.ErrorsOnly);
				return;
			}
			//build sql
			string cmd = "INSERT INTO [ECMServerData] (";
			cmd += "[Timestamp], ";
			cmd += "[device], ";
			cmd += "[ch1watts], ";
			cmd += "[ch2watts], ";
			cmd += "[aux1watts], ";
			cmd += "[aux2watts], ";
			cmd += "[aux3watts], ";
			cmd += "[aux4watts], ";
			cmd += "[aux5watts], ";
			cmd += "[ch1kwh], ";
			cmd += "[ch2kwh], ";
			cmd += "[volts], ";
			cmd += "[ch1amps], ";
			cmd += "[ch2amps], ";
			cmd += "[ch1ws], ";
			cmd += "[ch2ws], ";
			cmd += "[ch1static_ws], ";
			cmd += "[ch2static_ws], ";
			cmd += "[seconds], ";
			cmd += "[ch1polarized_ws], ";
			cmd += "[ch2polarized_ws], ";
			cmd += "[ch1static_polarized_ws], ";
			cmd += "[ch2static_polarized_ws], ";
			cmd += "[aux1ws], ";
			cmd += "[aux2ws], ";
			cmd += "[aux3ws], ";
			cmd += "[aux4ws], ";
			cmd += "[aux5ws], ";
			cmd += "[aux5dc_volts]) ";
			cmd += "VALUES(";
			// 14 plus 15 placeholders gives 29, one for each column listed above.
			cmd += "?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ";
			cmd += "?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?);";


			// OLE DB binds ? placeholders by position, so the names below are only labels.
			// Parameter i fills the i-th ? and therefore the i-th column.
			OleDbCommand c = new OleDbCommand();
			c.Connection = m_connection;
			c.CommandText = cmd;
			//next... prepare the params
			c.Parameters.Add("@[Timestamp]", OleDbType.Date);
			c.Parameters.Add("@[device]", OleDbType.Integer);
			c.Parameters.Add("@[ch1watts]", OleDbType.Integer);
			c.Parameters.Add("@[ch2watts]", OleDbType.Integer);
			c.Parameters.Add("@[aux1watts]", OleDbType.Integer);
			c.Parameters.Add("@[aux2watts]", OleDbType.Integer);
			c.Parameters.Add("@[aux3watts]", OleDbType.Integer);
			c.Parameters.Add("@[aux4watts]", OleDbType.Integer);
			c.Parameters.Add("@[aux5watts]", OleDbType.Integer);
			c.Parameters.Add("@[ch1kwh]", OleDbType.Double);
			c.Parameters.Add("@[ch2kwh]", OleDbType.Double);
			c.Parameters.Add("@[volts]", OleDbType.Double);
			c.Parameters.Add("@[ch1amps]", OleDbType.Double);
			c.Parameters.Add("@[ch2amps]", OleDbType.Double);
			c.Parameters.Add("@[ch1ws]", OleDbType.Double);
			c.Parameters.Add("@[ch2ws]", OleDbType.Double);
			c.Parameters.Add("@[ch1static_ws]", OleDbType.Double);
			c.Parameters.Add("@[ch2static_ws]", OleDbType.Double);
			c.Parameters.Add("@[seconds]", OleDbType.Integer);
			c.Parameters.Add("@[ch1polarized_ws]", OleDbType.Double);
			c.Parameters.Add("@[ch2polarized_ws]", OleDbType.Double);
			c.Parameters.Add("@[ch1static_polarized_ws]", OleDbType.Double);
			c.Parameters.Add("@[ch2static_polarized_ws]", OleDbType.Double);
			c.Parameters.Add("@[aux1ws]", OleDbType.Integer);
			c.Parameters.Add("@[aux2ws]", OleDbType.Integer);
			c.Parameters.Add("@[aux3ws]", OleDbType.Integer);
			c.Parameters.Add("@[aux4ws]", OleDbType.Integer);
			c.Parameters.Add("@[aux5ws]", OleDbType.Integer);
			c.Parameters.Add("@[aux5dc_volts]", OleDbType.Integer);

			
			// A Prepare failure is reported, but the method still assigns the values and executes.
			try
			{
				c.Prepare();
			}
			catch(Exception e)
			{
				SendDebug("Database: Failed to prepare SQL Command.",DebugLevel.ErrorsOnly);
				SendDebug("Database: "+cmd,DebugLevel.ErrorsOnly);
				System.Windows.Forms.MessageBox.Show(e.Message);
				System.Windows.Forms.MessageBox.Show(cmd);
			}

			c.Parameters[0].Value = data.LogDate;
			// For floating-point sources, Convert.ToInt32 rounds to the nearest integer with ties
			// going to even, so 2.5 becomes 2 and 3.5 becomes 4. Values outside the 32-bit range
			// throw OverflowException, which this method does not catch.
			c.Parameters[1].Value = Convert.ToInt32(data.DeviceID);
			c.Parameters[2].Value = Convert.ToInt32(data.Channel1Watts);
			c.Parameters[3].Value = Convert.ToInt32(data.Channel2Watts);
			c.Parameters[4].Value = Convert.ToInt32(data.Aux1Watts);
			c.Parameters[5].Value = Convert.ToInt32(data.Aux2Watts);
			c.Parameters[6].Value = Convert.ToInt32(data.Aux3Watts);
			c.Parameters[7].Value = Convert.ToInt32(data.Aux4Watts);
			c.Parameters[8].Value = Convert.ToInt32(data.Aux5Watts);
			c.Parameters[9].Value = data.Channel1AccumulatedKilowattHours;
			c.Parameters[10].Value = data.Channel2AccumulatedKilowattHours;
			c.Parameters[11].Value = data.Volts;
			c.Parameters[12].Value = data.Channel1Amperage;
			c.Parameters[13].Value = data.Channel2Amperage;
			// Parameters 14, 16, 19 and 21 receive text, while the channel 2 values receive
			// doubles. The text is converted to the declared Double type when the command runs.
			c.Parameters[14].Value = data.Channel1AccumulatedWattSecond.ToString();
			c.Parameters[15].Value = Convert.ToDouble(data.Channel2AccumulatedWattSecond);
			c.Parameters[16].Value = data.Channel1AccumulatedWattSecondStatic.ToString();
			c.Parameters[17].Value = Convert.ToDouble(data.Channel2AccumulatedWattSecondStatic);
			c.Parameters[18].Value = Convert.ToInt32(data.Seconds);
			c.Parameters[19].Value = data.Channel1AccumulatedWattSecondPolarized.ToString();
			c.Parameters[20].Value = Convert.ToDouble(data.Channel2AccumulatedWattSecondPolarized);
			c.Parameters[21].Value = data.Channel1AccumulatedWattSecondStaticPolarized.ToString();
			c.Parameters[22].Value = Convert.ToDouble(data.Channel2AccumulatedWattSecondStaticPolarized);
			c.Parameters[23].Value = Convert.ToInt32(data.Aux1AccumulatedWattSecond);
			c.Parameters[24].Value = Convert.ToInt32(data.Aux2AccumulatedWattSecond);
			c.Parameters[25].Value = Convert.ToInt32(data.Aux3AccumulatedWattSecond);
			c.Parameters[26].Value = Convert.ToInt32(data.Aux4AccumulatedWattSecond);
			c.Parameters[27].Value = Convert.ToInt32(data.Aux5AccumulatedWattSecond);
			c.Parameters[28].Value = Convert.ToInt32(data.Aux5DCVoltage);

			// Errors are reported and swallowed, so the caller gets no signal that the row was not
			// added.
			try
			{
				c.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				SendDebug("Database: Failed to execute command.",DebugLevel.ErrorsOnly);
				System.Windows.Forms.MessageBox.Show("Add: Failed to execute - "+e.Message);
			}
		}

		/// <summary>
		/// Returns the saved accumalator based on the type and channel
		/// </summary>
		public void GetSavedAccumalator(ref Accumalator acc)
		{
			// Type is stored and matched by its ToString text, so any change to that text stops
			// earlier rows from matching.
			string type = acc.Type.ToString();
			string cmd_text = "SELECT * FROM Accumulators WHERE [type] = ? AND channel = ?;";
			OleDbCommand command = new OleDbCommand(cmd_text, m_connection);
			command.Parameters.AddWithValue("@type", type);
			// A null channel is bound as the empty string, the same way SaveAccumalator stores it.
			command.Parameters.AddWithValue("@channel", acc.Channel ?? "");

			try
			{
				using(OleDbDataReader dreader = command.ExecuteReader())
				{
					// Only the first matching row is used. Its ordinals are passed to Init in the
					// order seconds (2), watts (3), pwatts (4), update (6), year (5). If there is
					// no row or a read throws, Init is not called and the error is swallowed.
					if(dreader.Read())
						acc.Init(dreader.GetInt64(2),dreader.GetInt64(3), dreader.GetInt64(4), dreader.GetDateTime(6), dreader.GetInt32(5));
				}
			}
			catch
			{}

			// Both arrays start as zeros, so a missing AccData row gives that set all zeros.
			double[] nonpolarized = new double[acc.Count];
			double[] polarized = new double[acc.Count];

			//get non polarized
			cmd_text = "SELECT * FROM AccData WHERE [type] = ? AND channel = ? AND polarized = 0;";
			// Ordinal i+3 is the column named i: slot 0 is at ordinal 3 and slot 59 at ordinal 62.
			// Count must not exceed 60 for every slot to be read.
			command = new OleDbCommand(cmd_text, m_connection);
			command.Parameters.AddWithValue("@type", type);
			command.Parameters.AddWithValue("@channel", acc.Channel ?? "");

			try
			{
				using(OleDbDataReader dreader = command.ExecuteReader())
				{
					if(dreader.Read())
						for( int i = 0; i < acc.Count; ++i )
							nonpolarized[i] = dreader.GetDouble(i+3);
				}
			}
			catch
			{}
			
			//get polarized
			cmd_text = "SELECT * FROM AccData WHERE [type] = ? AND channel = ? AND polarized = 1;";
			// If an exception is thrown partway through, the slots read before it keep their
			// values and the rest stay zero.
			command = new OleDbCommand(cmd_text, m_connection);
			command.Parameters.AddWithValue("@type", type);
			command.Parameters.AddWithValue("@channel", acc.Channel ?? "");

			try
			{
				using(OleDbDataReader dreader = command.ExecuteReader())
				{
					if(dreader.Read())
						for( int i = 0; i < acc.Count; ++i )
							polarized[i] = dreader.GetDouble(i+3);
				}
			}
			catch
			{}

			// Set is reached even when all three queries failed.
			acc.Set(nonpolarized,polarized);
		}

		/// <summary>
		/// Saves the accumalator based on the type of accumalator and channel.
		/// </summary>
		/// <param name="acc"></param>
		public void SaveAccumalator(ref Accumalator acc)
		{
			string type = acc.Type.ToString();
			string cmd_text;

			// CheckAccum also returns false on a query error, so a failed check leads to an
			// INSERT.
			if(CheckAccum("Accumulators",type,acc.Channel,""))
			{
				// Numbers and the date are embedded as quoted ToString text, which the database
				// converts to the column types. Only type and channel are parameters, bound in
				// that order to the two ?.
				cmd_text = "UPDATE Accumulators SET [seconds] = '"+acc.SSeconds.ToString()+"', "+
														"[watts] = '"+acc.SWatts.ToString()+"', "+
														"[pwatts] = '"+acc.SPWatts.ToString()+"', "+
														"[year] = '"+acc.Year.ToString()+"', "+
														"[update] = '"+acc.LastUpdate.ToString()+"' "+
												"WHERE [type] = ? AND channel = ?;";
			}
			else //else create a new one
			{
				// Here the two ? are the first two VALUES entries, so the same two AddWithValue
				// calls below serve both branches.
				cmd_text = "INSERT INTO [Accumulators] (";
				cmd_text += "[type], [channel], [seconds], [watts], [pwatts], [year], [update]) ";
				cmd_text += "VALUES(";
				//type
				cmd_text += "?, ";
				//channel
				cmd_text += "?, ";
				//seconds
				cmd_text += "'" + acc.SSeconds.ToString() + "', ";
				//watts
				cmd_text += "'" + acc.SWatts.ToString() + "', ";
				//pwatts
				cmd_text += "'" + acc.SPWatts.ToString() + "', ";
				//year
				cmd_text += "'" + acc.Year.ToString() + "', ";
				//update
				cmd_text += "'" + acc.LastUpdate.ToString() + "');";
			}

			// A failure here is reported, and the method still goes on to save both AccData rows.
			OleDbCommand command = new OleDbCommand(cmd_text, m_connection);
			command.Parameters.AddWithValue("@type", type);
			command.Parameters.AddWithValue("@channel", acc.Channel ?? "");

			try
			{
				command.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				SendDebug("Database: Failed to execute command.",DebugLevel.ErrorsOnly);
				System.Windows.Forms.MessageBox.Show(e.Message);
				System.Windows.Forms.MessageBox.Show(cmd_text);
			}

			//ok we need to do some checking...

			//get non polarized
			if(CheckAccum("AccData",type,acc.Channel,"0"))
			{
				// This builds "[0] = 'v0', [1] = 'v1', ..." for Count slots, calling
				// GetNonPolarized once for each slot.
				cmd_text = "UPDATE AccData SET ";
				for( int i = 0; i < acc.Count; ++i )
				{
					if(i!=0)
						cmd_text += ", ";
					cmd_text += "["+i.ToString() + "] = '" + acc.GetNonPolarized()[i] +"'";
				}
				// The polarized flag is a literal here, written as the text '0'. Only type and
				// channel are bound.
				cmd_text += " WHERE [type] = ? AND channel = ? AND polarized = '0';";
			}
			else
			{
				// The column list and the value list are built by two loops over the same Count,
				// so their lengths always match. For example, Count 2 gives "([type], [channel],
				// [polarized], [0], [1]) VALUES (?, ?, '0', 'a', 'b')".
				cmd_text = "INSERT INTO [AccData] ([type], [channel], [polarized], ";
				//setup the columns
				for( int i = 0; i < acc.Count; ++i )
				{
					if(i!=0)
						cmd_text += ", ";
					cmd_text += "["+i.ToString() + "]";
				}
				//continue setup
				cmd_text += ") VALUES (?, ?, '0', ";
				//now to setup the values...
				for( int i = 0; i < acc.Count; ++i )
				{
					if(i!=0)
						cmd_text += ", ";
					cmd_text += "'"+acc.GetNonPolarized()[i]+"'";
				}
				//finish the sql statement
				cmd_text += ");";
			}

			// A new command is created, so type and channel are bound again for this statement.
			command = new OleDbCommand(cmd_text, m_connection);
			command.Parameters.AddWithValue("@type", type);
			command.Parameters.AddWithValue("@channel", acc.Channel ?? "");

			try
			{
				command.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				SendDebug("Database: Failed to execute command.",DebugLevel.ErrorsOnly);
				System.Windows.Forms.MessageBox.Show(e.Message);
				System.Windows.Forms.MessageBox.Show(cmd_text);
			}

			//get polarized...
			if(CheckAccum("AccData",type,acc.Channel,"1"))
			{
				// Mirrors the non-polarized save, using the GetPolarized values and the flag '1'.
				cmd_text = "UPDATE AccData SET ";
				for( int i = 0; i < acc.Count; ++i )
				{
					if(i!=0)
						cmd_text += ", ";
					cmd_text += "["+i.ToString() + "] = '" + acc.GetPolarized()[i] +"'";
				}
				cmd_text += " WHERE [type] = ? AND channel = ? AND polarized = '1';";
			}
			else
			{
				cmd_text = "INSERT INTO [AccData] ([type], [channel], [polarized], ";
				//setup the columns
				for( int i = 0; i < acc.Count; ++i )
				{
					if(i!=0)
						cmd_text += ", ";
					cmd_text += "["+i.ToString() + "]";
				}
				//continue setup
				cmd_text += ") VALUES (?, ?, '1', ";
				//now to setup the values...
				for( int i = 0; i < acc.Count; ++i )
				{
					if(i!=0)
						cmd_text += ", ";
					cmd_text += "'"+acc.GetPolarized()[i]+"'";
				}
				//finish the sql statement
				cmd_text += ");";
			}

			command = new OleDbCommand(cmd_text, m_connection);
			command.Parameters.AddWithValue("@type", type);
			command.Parameters.AddWithValue("@channel", acc.Channel ?? "");

			try
			{
				command.ExecuteNonQuery();
			}
			catch(Exception e)
			{
				SendDebug("Database: Failed to execute command.",DebugLevel.ErrorsOnly);
				System.Windows.Forms.MessageBox.Show(e.Message);
				System.Windows.Forms.MessageBox.Show(cmd_text);
			}
		}


		/// <summary>
		/// Returns whether any row in the table matches type and channel, and also polarized when
		/// that argument is non-empty. An empty string means no polarized filter, which
		/// Accumulators needs because it has no polarized column.
		/// </summary>
		private bool CheckAccum(string table, string a_type, string channel, string polarized)
		{
			// The table name is concatenated into the SQL. Callers in this class pass only the
			// fixed names Accumulators and AccData.
			string cmd_text = "SELECT * FROM "+table+" WHERE [type] = ? AND channel = ?";
			
			if(polarized == "")
				cmd_text += ";";
			else
				cmd_text += " AND polarized = ?;";

			OleDbCommand cm = new OleDbCommand(cmd_text, m_connection);
			cm.Parameters.AddWithValue("@type", a_type ?? "");
			cm.Parameters.AddWithValue("@channel", channel ?? "");
			// This parameter is added only when the third ? is present, which keeps the parameter
			// count equal to the placeholder count.
			if(polarized != "")
				cm.Parameters.AddWithValue("@polarized", polarized ?? "");

			try
			{
				OleDbDataReader dreader = cm.ExecuteReader();
				// HasRows reports whether any row matched without reading it. The reader is closed
				// before the method returns.
				bool result = dreader.HasRows;
				dreader.Close();
				return result;
			}
			catch
			{}

			// Reached only when the query throws, so an error looks the same as no match.
			return false;
		}

		/// <summary>
		/// Gets the latest values of the given column.
		/// </summary>
		public double[] GetWattPoints(string ch, int quantity)
		{
			double[] result;
			string	 command_txt;

			OleDbDataAdapter reg = null;
			DataSet records = new DataSet();

			// The whole table is loaded with no ORDER BY, so "latest" means the last rows in the
			// order the provider returns them.
			command_txt = "SELECT * from ECMServerData;";
		
			try
			{
				// Fill opens the connection when it is closed and closes it again afterwards.
				reg = new OleDbDataAdapter(command_txt, m_connection);
				//Fill the dataset
				reg.Fill(records);
			}
			catch(Exception e)
			{
				System.Windows.Forms.MessageBox.Show("Failed to create adaptor. " + e.Message);
				return new double[0];
			}
			DataTable t = records.Tables[0];

			// With 100 rows and quantity 10, startloc is 90, so result[0] is row 90 and result[9]
			// is row 99. With 8 rows and quantity 10, all 8 are returned, so the result can be
			// shorter than requested.
			if(t.Rows.Count > quantity)
			{
				int startloc = t.Rows.Count-quantity;
				result = new double[quantity];

				// ch must be an existing column name. An unknown name or a null value in that
				// column throws, and neither error is caught here.
				for( int i = startloc; i < t.Rows.Count; ++i )
					result[(i-startloc)] = Convert.ToDouble(t.Rows[i][ch]);
			}
			else
			{
				result = new double[t.Rows.Count];

				for( int i = 0; i < t.Rows.Count; ++i )
					result[i] = Convert.ToDouble(t.Rows[i][ch]);
			}

			return result;

		}
		/// <summary>
		/// Returns a command for the client to bind to.
		/// </summary>
		/// <returns></returns>
		public OleDbCommand DBBinding()
		{
			OleDbCommand result;

			string command_txt = "SELECT * FROM ECMServerData;";
		 
			// The command is returned without being executed and uses the shared connection.
			// Executing it directly requires that connection to be open.
			result = new OleDbCommand(command_txt, m_connection);
			
			return result;
		}


		/// <summary>
		/// Sends a debug message with the given level.
		/// </summary>
		/// <param name="message"> The debug message. </param>
		/// <param name="level"> The debug level. </param>
		private void SendDebug(string message, DebugLevel level)
		{
			// A message is raised when the configured level is at or above the message's level;
			// for example, an ErrorsOnly message passes at ErrorsOnly and at any higher level.
			if(m_debug_level >= level)
			{
				// Raising is skipped when nothing has subscribed.
				if (DebugMessage != null)
					DebugMessage(this, new DebugEventArgs(message, level));
			}
		}
		#endregion

	}

}
