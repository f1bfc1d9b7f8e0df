/*
 * Reads SQL Server catalog metadata into list objects: schemas, tables, views, routines with their
 * parameters, data types and database triggers. For a single table it also loads columns, keys,
 * relations, checks, indexes, triggers, privileges, space usage and dependencies, and it reads and
 * writes extended properties. Queries run through OpenCommand, which stores the reader in the
 * shared read field; each loader closes it before its next query and in finally. Errors go to
 * db.SetError along with the SQL text, and the method returns false. LoadTypesList fills the
 * static typeList that LoadColumnList looks up, and LoadTableDepends stores indexes into tabList,
 * viewList and procList.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Data;

namespace common3
{
	public class CDBSchema
	{
		// array of possible DB types, will be filled with the datatypes of the database
		public static DbObjList<DataTypeProps> typeList = new DbObjList<DataTypeProps>();

		// schema of type: user / system
		// objects of DB type: tables, views, stored procedures, database triggers
		private const string ALL_SCHEMAS = "<all schemas>";

		/// <summary>
		/// Supplies the connection, the error store, the Exec and CloseQuery calls and the
		/// IsSql2000 switch between 'user' and 'schema' level names.
		/// </summary>
		private CDB3 db = null;
		/// <summary>
		/// cmd and read are shared by every loader and overwritten by each query, so a method must
		/// close read before it opens the next command.
		/// </summary>
		private SqlCommand cmd = null;
		private SqlDataReader read = null;

		/// <summary>
		/// Filled by LoadSchemasList; the last entry is the ALL_SCHEMAS marker, which the loaders
		/// treat as "no schema filter".
		/// </summary>
		public ObservableCollection<string> schList = new ObservableCollection<string>();
		public DbObjList<TableProps> tabList = new DbObjList<TableProps>();
		public DbObjList<TableProps> viewList = new DbObjList<TableProps>();
		public DbObjList<ProcProps> procList = new DbObjList<ProcProps>();
		public DbObjList<TriggerProps> dbTrigList = new DbObjList<TriggerProps>();
				
		// constructor
		public CDBSchema(CDB3 db)
		{
			this.db = db;
		}
		
		//
		// public methods
		//
		// test that the type_name is present in the typelist list
		public static bool IsTypeName(string name) {
			// string.Compare here is case-sensitive, so "INT" does not match a type listed as
			// "int".
			foreach (DataTypeProps typ in typeList.list) {
				if (string.Compare(typ.Name, name) == 0) return true;
			}
			return false;
		}

		// Filter a list containing only user defined datatypes
		public static List<DataTypeProps> UserDefinedTypes() {
			// UserDefined is set in LoadTypesList for types whose user type code is above 255.
			List<DataTypeProps> res = new List<DataTypeProps>();
			foreach (DataTypeProps typ in typeList.list) {
				if (typ.UserDefined) res.Add(typ);
			}
			return res;
		}

		// escape a value placed inside a quoted SQL literal
		private static string Esc(string value) {
			// Doubles single quotes so the value stays inside its literal, e.g. O'Brien becomes
			// O''Brien; null is passed through.
			return value == null ? null : value.Replace("'", "''");
		}

        // exceute SQL command which return reader
		private SqlCommand OpenCommand(string sql, ref SqlDataReader read) {
			// Exceptions from ExecuteReader reach the caller's catch; the reader comes back
			// through ref so the caller's finally can close it.
			SqlCommand cmd = new SqlCommand(sql, db.conn);
			if (cmd == null) {
				read = null;
			} else {
				read = cmd.ExecuteReader();
			}
			return cmd;
		}

        // execute SQL command which returns a scalar
        private SqlCommand OpenCommandScalar(string sql, out object res)
        {
            // ExecuteScalar returns the first column of the first row, so a query with no rows
            // leaves res null.
            SqlCommand cmd = new SqlCommand(sql, db.conn);
            if (cmd != null)
                res = cmd.ExecuteScalar();
            else
                res = null;
            return cmd;
        }

        // this one loads only TABLES of TABLE type
		private bool LoadTabList(string schema, string type, ref DbObjList<TableProps> list) {
			// The list is cleared before the connection check, so a disconnected call leaves it
			// empty and returns false.
			list.Clear();
			if (!db.IsConnected) return false;

			string sqlwhere = "";
			if (schema != null && schema.Length > 0 && schema != ALL_SCHEMAS) {
				sqlwhere = " and TABLE_SCHEMA='" + Esc(schema) + "'";
			}
			// The type goes through LIKE '%...%', so "TABLE" matches the catalog's 'BASE TABLE'
			// rows; the type passed in, not the catalog value, is stored on each TableProps.
			string sql = string.Format("select TABLE_SCHEMA,TABLE_NAME from INFORMATION_SCHEMA.TABLES where TABLE_TYPE like '%{1}%'{0} order by TABLE_NAME", sqlwhere, type);
			try {
				cmd = OpenCommand(sql, ref read);
				while (read.Read()) {
					list.list.Add(new TableProps(read.GetString(0), read.GetString(1), type));
				}
			} catch (Exception ex) {
				db.SetError(ex, sql);
				return false;
			} finally {
				if (read != null && !read.IsClosed) read.Close();
			}
			return true;
		}

		// this function loads all sql functions and procedures from the SQL server
		public bool LoadProcList(string schema) {
			// A schema beginning with "<" (the ALL_SCHEMAS marker) turns the filter off, just as
			// null or empty does.
			bool bschema = schema != null && schema.Length > 0 && !schema.StartsWith("<");
			string sql = "SELECT ROUTINE_SCHEMA,ROUTINE_NAME,CREATED,ROUTINE_TYPE,ROUTINE_DEFINITION,DATA_TYPE,CHARACTER_MAXIMUM_LENGTH" +
				" FROM INFORMATION_SCHEMA.ROUTINES";
			if (bschema) sql = sql + " where ROUTINE_SCHEMA='" + Esc(schema) + "'";

			procList.Clear();
			try {
				cmd = OpenCommand(sql, ref read);
				while (read.Read()) {
					ProcProps proc = new ProcProps();
					proc.Schema = read.GetString(0);
					proc.Name = read.GetString(1);
					proc.CreateDate = read.GetValue(2).ToString();
					proc.ObjectType = read.GetString(3).ToLower();
					proc.OriginalText = read.IsDBNull(4) ? "" : read.GetString(4);
					// Only functions get a return type. A length is appended when present, e.g.
					// nvarchar with length 50 gives "nvarchar(50)".
					if (proc.ObjectType.ToLower().Contains("function")) {
						proc.ReturnDataType = read.GetString(5);
						if (!read.IsDBNull(6)) proc.ReturnDataType = proc.ReturnDataType + "(" + read.GetValue(6).ToString() + ")";
					}
					procList.list.Add(proc);
				}
			} catch (Exception ex) {
				db.SetError(ex, sql);
				return false;
			} finally {
				if (read != null && !read.IsClosed) read.Close();
			}

			// The fragment ends in "and" so it can sit in front of the mode test; when it is empty
			// the where clause holds only the mode test.
			string addWhere = "";
			if (bschema) addWhere = " SPECIFIC_SCHEMA='" + Esc(schema) + "' and";
			sql = string.Format("SELECT SPECIFIC_SCHEMA,SPECIFIC_NAME, PARAMETER_NAME,PARAMETER_MODE,DATA_TYPE,CHARACTER_MAXIMUM_LENGTH" +
				" FROM INFORMATION_SCHEMA.PARAMETERS where {0} (PARAMETER_MODE='IN' or PARAMETER_MODE='INOUT')" +
				" order by SPECIFIC_SCHEMA,SPECIFIC_NAME,ORDINAL_POSITION", addWhere);
			try {
				string cur_schema = "";
				string cur_name = "";
				cmd = OpenCommand(sql, ref read);
				ProcProps proc = null;
				while (read.Read()) {
					string procSchema = read.GetString(0);
					string procName = read.GetString(1);
					// Rows are ordered by schema and routine name, so the routine is looked up in
					// procList only when either one changes; consecutive parameters reuse proc.
					if (procSchema != cur_schema || procName != cur_name) {
						proc = procList[procSchema, procName];
					}
					ProcParameter parm = new ProcParameter();
					parm.Name = read.GetString(2);
					parm.Mode = read.GetString(3);
					parm.DataType = read.GetString(4);
					if (!read.IsDBNull(5)) parm.DataType = parm.DataType + "(" + read.GetValue(5).ToString() + ")";
					proc.parms.Add(parm);
					cur_schema = procSchema;
					cur_name = procName;
				}
			} catch (Exception ex) {
				db.SetError(ex, sql);
				return false;
			} finally {
				if (read != null && !read.IsClosed) read.Close();
			}
			return true;
		}
		
		
		// load list for TABLE type
		public bool LoadTabList(string schema) {
			return LoadTabList(schema, "TABLE", ref tabList);
		}
		// load list for VIEW type
		public bool LoadViewList(string schema) {
			return LoadTabList(schema, "VIEW", ref viewList);
		}
		
		// get SCHEMA list defined on the current database 
		public bool LoadSchemasList() {
			schList.Clear();
			if (!db.IsConnected) return false;
			// load also the dummy constant to the list 
			if (!db.ListByQuery("select distinct(TABLE_SCHEMA) from INFORMATION_SCHEMA.TABLES", ref schList)) return false;
			// The marker is appended after the distinct schema names, so it is always the last
			// entry.
			schList.Add(ALL_SCHEMAS);

			return true;
		}
		
		// LOAD database list types
		public bool LoadTypesList() {
			string sql = "sp_datatype_info";
			typeList.Clear();
			try {
				cmd = OpenCommand(sql, ref read);
				// Columns of sp_datatype_info are read by ordinal; a type counts as user-defined
				// when column 19 exceeds 255.
				while (read.Read()) {
					// IMPORTANT, this array starts at zero
					typeList.list.Add(new DataTypeProps(
						read.GetString(0),		// 0->Numname
						read.GetInt16(1),		// 1->SQLDATATYPE
						read.GetInt16(19) > 255,// 19->USERDEFINED
						read.GetValue(2).ToString(),	// 2->Length
						read.GetValue(6).ToString() == "1"	// 6->NULLABLE
						));
				}
			} catch (Exception ex) {
				db.SetError(ex, sql);
				return false;
			} finally {
				if (read != null && !read.IsClosed) read.Close();
			}

			// assign the type assignments
			for (int i = 0; i < typeList.list.Count; i++) {
				// Each user-defined type takes as ParentName the name of the first
				// non-user-defined type in list order that shares its Code. LoadColumnList relies
				// on this to give such columns a base type.
				if (typeList.list[i].UserDefined) {
					for (int j = 0; j < typeList.list.Count; j++) {
						if (typeList.list[j].Code == typeList.list[i].Code && !typeList.list[j].UserDefined) {
							typeList.list[i].ParentName = typeList.list[j].Name;
							break;
						}
					}
				}
			}
			return true;
		}
		
		// common relation processing function
		private static void AddRelations(SqlDataReader read, bool up, ref TableProps tab) {
			// sp_fkeys returns one row per key column, and consecutive rows with the same FK_NAME
			// are merged into one RelationshipProps. A two-column key FK_A yields two rows and one
			// relation whose FromColumn and ToColumn each hold two names. The current relation is
			// stored when the name changes and once more after the loop.
			RelationshipProps rel = new RelationshipProps();
			// IMPORTANT, the fk order MUST be taken in account, they can be listed in wrong order
			string oldFK = "";
			while (read.Read()) {
				string PKTABLE_OWNER = read.GetString(1);
				string PKTABLE_NAME = read.GetString(2);
				string PKCOLUMN_NAME = read.GetString(3);
				string FKTABLE_OWNER = read.GetString(5);
				string FKTABLE_NAME = read.GetString(6);
				string FKCOLUMN_NAME = read.GetString(7);
				Int16 UPDATE_RULE = read.GetInt16(9);
				Int16 DELETE_RULE = read.GetInt16(10);
				string FK_NAME = read.GetString(11);
				string PK_NAME = read.GetString(12);
				if (oldFK != FK_NAME) {
					if (oldFK.Length != 0) {
						// In the up pass, keys of the table that point back to itself are skipped,
						// so a self-reference is recorded only once, from the down pass.
						if (!up || rel.FromTable != rel.ToTable || rel.FromSchema != rel.ToSchema) {
							tab.relations.Add(rel);
						}
						rel = new RelationshipProps();
					}
					oldFK = rel.ToKeyName = FK_NAME;
					rel.up = up;
					rel.FromKeyName = PK_NAME;
					rel.FromTable = PKTABLE_NAME;
					rel.FromSchema = PKTABLE_OWNER;
					rel.ToTable = FKTABLE_NAME;
					rel.ToSchema = FKTABLE_OWNER;
					rel.UpdateRule = UPDATE_RULE;
					rel.DeleteRule = DELETE_RULE;
				}
				rel.FromColumn.Add(PKCOLUMN_NAME);
				rel.ToColumn.Add(FKCOLUMN_NAME);
				// set the IsMigrated flag
				if (!up) foreach (ColumnProps column in tab.columns) {
					if (column.Name == FKCOLUMN_NAME) {
						column.IsMigrated = true;
						break;
					}
				}
			}
			// add the last relationship
			if (oldFK.Length != 0) {
				if (!up || rel.FromTable != rel.ToTable || rel.FromSchema != rel.ToSchema) {
					tab.relations.Add(rel);
				}
			}
            // The reader is closed here so the caller can run its next command straight away.
            read.Close();
			
		}

		// get sp_addextendedproperty
		private static string ExtPropsSQL(string Prefix, string Prefix0, DbObjProps tab) 
		{
			// Builds the argument tail that names an object for fn_listextendedproperty or
			// sp_*extendedproperty. Prefix must end with a '{0}' slot for the level-0 schema. For
			// table dbo.Orders and a drop prefix it gives "...'schema', 'dbo','table','Orders',
			// null, null". Columns, triggers, indexes and constraints with an Owner name the owner
			// at level 1 and themselves at level 2. Without an Owner, Prefix0 is used with the
			// object type at level 0, as for database triggers. Types not in the switch keep their
			// own ObjectType at level 1.
			string sql = "";			
			string objectType = tab.ObjectType;
            switch (objectType)
            {
                case "stored procedure": objectType = "procedure"; break;
                case "table function": objectType = "function"; break;
                case "table": objectType = "table"; break;
                case "column":
                case "trigger":
                case "index":
                case "constraint":
                    if (tab.Owner == null)
                    {
                        sql = string.Format(Prefix0 + " '{0}','{1}',null,null,null,null",
                            objectType, Esc(tab.Name));
                    }
                    else
                    {
                        sql = string.Format(Prefix + "'table','{1}', '{2}', '{3}'", Esc(tab.Owner.Schema), Esc(tab.Owner.Name), objectType, Esc(tab.Name));
                    }
                    break;
            }
			if (sql.Length == 0) {
				sql = string.Format(Prefix + "'{1}','{2}', null, null", Esc(tab.Schema), objectType, Esc(tab.Name));
			}
			return sql;
		}
		
		// delete the extended property to the table 
		public bool DeleteExtProp(DbObjProps tab, string prop) {
			bool bres = true;
			// The doubled braces leave a literal {0} after this Format, so ExtPropsSQL can put the
			// schema there.
			string Prefix = string.Format("exec sp_dropextendedproperty '{0}','{1}', '{{0}}',", Esc(prop), db.IsSql2000 ? "user" : "schema");
			string sql = ExtPropsSQL(Prefix, string.Format("exec sp_dropextendedproperty '{0}',", Esc(prop)), tab);
			if (!db.Exec(sql)) {
				C3Settings.log.Write(db);
				bres = false;
			}
			// CloseQuery runs whether or not Exec succeeded.
			db.CloseQuery();

			return bres;
		}

		// set the extended property to the table 
		public bool SaveExtProp(DbObjProps tab, string prop, string descr) {
			string sqllevel = db.IsSql2000 ? "user" : "schema";
			// The description ends up inside a format string that ExtPropsSQL formats again, so
			// braces are doubled as well as quotes: "a{b}" becomes "a{{b}}" here and "a{b}" in the
			// final SQL.
			string safe_descr = descr.Replace("'", "''").Replace("{", "{{").Replace("}", "}}");
			string PrefixUpdate = string.Format("exec sp_updateextendedproperty '{0}','{1}','{2}', '{{0}}',", Esc(prop), safe_descr, sqllevel);
			string PrefixAdd = string.Format("exec sp_addextendedproperty '{0}','{1}','{2}', '{{0}}',", Esc(prop), safe_descr, sqllevel);
			bool bres = true;
			string PrefixTest = string.Format("SELECT count(*) FROM  ::fn_listextendedproperty('{0}', ", Esc(prop));

			string P2000 = PrefixTest + "'user'";
			string P2005 = PrefixTest + "'schema'";
			string PrefixCheck = (db.IsSql2000 ? P2000 : P2005) + ",'{0}',";
			// Counts how many properties of this name already exist on the object; the closing
			// parenthesis completes the fn_listextendedproperty call.
			string sql = ExtPropsSQL(PrefixCheck, PrefixTest, tab) + ")";

			// A count above zero selects sp_updateextendedproperty, otherwise
			// sp_addextendedproperty; if the count query fails, the error is recorded and an add
			// is attempted.
			bool bUpdate = false;
			try {
				cmd = OpenCommand(sql, ref read);
				if (read.Read() && (read.GetInt32(0) > 0)) bUpdate = true;
				read.Close();
			} catch (Exception ex) {
				db.SetError(ex, sql);
			}
			sql = ExtPropsSQL(bUpdate ? PrefixUpdate : PrefixAdd, string.Format("exec sp_{0}extendedproperty '{1}','{2}',", bUpdate ? "update" : "add", Esc(prop), safe_descr), tab);			
			if (!db.Exec(sql)) {
				C3Settings.log.Write(db);
				bres = false;
			}
			db.CloseQuery();
			return bres;		 
		}
	
		// set the description to the table 
		public bool SaveDescription(DbObjProps tab, string descr) {
			return SaveExtProp(tab, "MS_Description", descr);
		}
		// assume only loads the descriptions once... (not good!)
		public bool LoadExtProps(DbObjProps tab) {
			// An object with no properties at all passes this test every time, so it is queried
			// again on each call.
			if ((tab.Description != null && tab.Description.Length > 0) || tab.ExtProps.Count > 0) {
				return true; 
				// already loaded !
			}
			string P2000 = "SELECT [name],[value] FROM  ::fn_listextendedproperty(null, ";
			P2000 = P2000 + "'user'";
			string P2005 = "SELECT [name],[value] FROM  ::fn_listextendedproperty(null, ";
			P2005 = P2005 + "'schema'";
			string sql = (db.IsSql2000 ? P2000 : P2005) + ",'{0}',";
			sql = ExtPropsSQL(sql, "SELECT [name],[value] FROM  ::fn_listextendedproperty(null, ", tab) + ")";
			try {
				cmd = OpenCommand(sql, ref read);
				while (read.Read()) {
					string name = read.GetString(0);
					string value = read.GetString(1);
					// MS_Description fills Description; every other property name goes into
					// ExtProps.
					if (name == "MS_Description")
						tab.Description = value;
					else
						tab.ExtProps.Add(name, value);
				}
				read.Close();
			} catch (Exception ex) {
				db.SetError(ex, sql);
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Reads only the first result set of sp_depends. Each "schema.name" is split on '.' and
		/// resolved to an index in viewList, tabList or procList, so those lists must be loaded
		/// first. Names not found (negative index), triggers and constraints are skipped.
		/// </summary>
		public bool LoadTableDepends(ref TableProps tab) {
			tab.dependProc.Clear();
			tab.dependView.Clear();
			tab.dependTab.Clear();
			string sql = string.Format("sp_depends '{0}.{1}'", Esc(tab.QuotedSchema), Esc(tab.QuotedName));
			try {
				int last = -1;
				cmd = OpenCommand(sql, ref read);
				while (read.Read()) {
					string fullname = read.GetString(0);
					string restype = read.GetString(1);
					if (DbObjProps.isTrigger(restype) || DbObjProps.isConstraint(restype)) continue;
					string[] x = fullname.Split('.');	// read schema and table name
					int idt;
					switch (restype.ToLower()) {
						case "view":
							idt = viewList.IndexByName(x[0], x[1]);
							if (idt >= 0) tab.dependView.Add(idt);
							break;
						case "user table":
						case "table":
							idt = tabList.IndexByName(x[0], x[1]);
							// Consecutive rows naming the same table add its index once; the same
							// table reappearing after another table is added again.
							if (idt >= 0 && idt != last) {
								tab.dependTab.Add(idt);
							}
							last = idt;
							break;
						default:
							idt = procList.IndexByName(x[0], x[1]);
							if (idt >= 0) tab.dependProc.Add(idt);
							break;
					}
				}
				read.Close();
				// load all objects details about dependencies - needed for object description
				foreach (int idt in tab.dependTab) tabList.LoadItemDetails(idt, db);
				foreach (int idt in tab.dependView) viewList.LoadItemDetails(idt, db);
				foreach (int idt in tab.dependProc) procList.LoadItemDetails(idt, db);
			} catch (Exception ex) {
				db.SetError(ex, sql);
				return false;
			} finally {
				if (read != null && !read.IsClosed) read.Close();
			}
			return true;
		}
		public bool LoadTableSpaceUsage(ref TableProps tab) {
			string sql = string.Format("sp_spaceused '{0}.{1}'", Esc(tab.QuotedSchema), Esc(tab.QuotedName));
			try {
				cmd = OpenCommand(sql, ref read);
				while (read.Read()) {
					// sp_spaceused gives reserved, data and index sizes as text such as "72 KB",
					// and they are stored unchanged.
					tab.ReservedSpace = read.GetString(2);
					tab.DataSpace = read.GetString(3);
					tab.IndexSpace = read.GetString(4);
				}
				read.Close();
				// The row count is run as a separate scalar query and stored as a string.
				sql = string.Format("select count(*) from {0}.{1}", tab.QuotedSchema, tab.QuotedName);
                object res;
                cmd = OpenCommandScalar(sql, out res);
                if (res != null) tab.Rows = res.ToString();
			} catch (Exception ex) {
				db.SetError(ex, sql);
				return false;
			} finally {
				if (read != null && !read.IsClosed) read.Close();
			}
			return true;
		}
		public bool LoadTablePriveleges(ref TableProps tab) {
			// The privilege lists are created when null but not cleared, so a second call appends
			// the same rows again; LoadTableDetails calls this once per table.
			if (tab.priveleges == null) tab.priveleges = new List<ObjectPrivilege>();
			string sql = string.Format("sp_table_privileges '{0}','{1}'", Esc(tab.Name), Esc(tab.Schema));
			try {
				cmd = OpenCommand(sql, ref read);
				while (read.Read()) {
					// 3->GRANTOR, 4->GRANTEE, 5->PRIVILEGE, 6->IS_GRANTABLE
					ObjectPrivilege priv = new ObjectPrivilege(read.GetString(3), read.GetString(4), read.GetString(5), read.GetString(6));
					priv.Owner = tab;
					tab.priveleges.Add(priv);
				}
				read.Close();

				// load permmision on columns
				sql = string.Format("sp_column_privileges '{0}','{1}'", Esc(tab.Name), Esc(tab.Schema));
				cmd = OpenCommand(sql, ref read);
				while (read.Read()) {
					string COLUMN_NAME = read.GetString(3);
					// Column privileges attach only to columns already in tab.columns, so
					// LoadColumnList must run first.
					for (int i = 0; i < tab.columns.Count; i++) {
						if (COLUMN_NAME == tab.columns[i].Name) {
							if (tab.columns[i].priveleges == null) tab.columns[i].priveleges = new List<ObjectPrivilege>();
							ObjectPrivilege priv = new ObjectPrivilege(read.GetString(4), read.GetString(5), read.GetString(6), read.GetString(7), tab.columns[i]);
							tab.columns[i].priveleges.Add(priv);
						}
					}
				}
			} catch (Exception ex) {
				db.SetError(ex, sql);
				return false;
			} finally {
				if (read != null && !read.IsClosed) read.Close();
			}
			return true;
		}

		public bool LoadAllTriggersSQL(ref TableProps tab) {
			// Returns false only when the trigger list is null; the result of each LoadOriginalSQL
			// call is not checked.
			if (tab.triggers == null) return false;
			for (int i = 0; i < tab.triggers.Count; i++) {
				tab.triggers[i].LoadOriginalSQL(db);
			}
			return true;
		}

		public bool LoadDatabaseTriggers() {
			dbTrigList.Clear();
			if (db.IsSql2000) return false; // not supported
			// parent_id = 0 in sys.triggers selects triggers defined on the database rather than
			// on a table.
			string sql = "select name,create_date from sys.triggers where parent_id = 0";
			try {
				cmd = OpenCommand(sql, ref read);
				while (read.Read()) {
					TriggerProps prop = new TriggerProps(read.GetString(0));
					prop.CreateDate = read.GetValue(1).ToString();
					dbTrigList.list.Add(prop);
				}
				read.Close();
				foreach (TriggerProps prop in dbTrigList.list) {
					// Extended properties are read through db.schema after the reader is closed,
					// because LoadExtProps opens its own query.
					db.schema.LoadExtProps(prop);
				}
			} catch (Exception ex) {
				db.SetError(ex, sql);
				return false;
			}
			return true;
		}
		
		// load all triggers belong to the current table 
		public bool LoadTriggers(ref TableProps tab) {
			string sql = string.Format("sp_helptrigger '{0}.{1}'", Esc(tab.QuotedSchema), Esc(tab.QuotedName));
			tab.triggers.Clear();
			try {
				cmd = OpenCommand(sql, ref read);
				while (read.Read()) {
					TriggerProps trig = new TriggerProps(read.GetString(0));
					trig.Owner = tab;
					trig.Schema = tab.Schema;
					// sp_helptrigger flags are 1 when the trigger fires for that event or has that
					// timing.
					trig.IsUpdate = read.GetInt32(2) == 1;
					trig.IsDelete = read.GetInt32(3) == 1;
					trig.IsInsert = read.GetInt32(4) == 1;
					trig.IsAfter = read.GetInt32(5) == 1;
					trig.IsInsteadOf = read.GetInt32(6) == 1;
					tab.triggers.Add(trig);
				}
				read.Close();
				// Properties and create dates are loaded after the helptrigger reader is closed,
				// since each one runs its own query.
				for (int i = 0; i < tab.triggers.Count; i++) {
					LoadExtProps(tab.triggers[i]);
					tab.triggers[i].LoadCreateDate(db);
				}
				if (!db.IsSql2000 && tab.triggers.Count > 0) {
					sql = string.Format("select name,is_disabled from sys.triggers where parent_id = Object_id('{0}.{1}')", Esc(tab.QuotedSchema), Esc(tab.QuotedName));
					read.Close();
					cmd = OpenCommand(sql, ref read);
					while (read.Read()) {
						string trigname = read.GetString(0);
						string is_disabled = read.GetValue(1).ToString();
						for (int i = 0; i < tab.triggers.Count; i++) {
							if (tab.triggers[i].Name == trigname) {
								// is_disabled is a bit column whose text form is "True" or
								// "False"; the first trigger with a matching name takes the flag.
								tab.triggers[i].IsDisabled = string.Compare(is_disabled, "True") == 0;
								break;
							}
						}
					}
				}
			} catch (Exception ex) {
				db.SetError(ex, sql);
				return false;
			} finally {
				if (read != null && !read.IsClosed) read.Close();
			}
			return true;
		}

        // load all indexes defined on the current table
		public bool LoadIndexes(ref TableProps tab) {
			string sql = string.Format("sp_helpindex '{0}.{1}'", Esc(tab.QuotedSchema), Esc(tab.QuotedName));
			tab.indexes.Clear();
			try {
				cmd = OpenCommand(sql, ref read);
				while (read.Read()) {
					// sp_helpindex supplies the index name, its description and its key list, in
					// that order.
					IndexProps index = new IndexProps(
						read.GetString(0),
						read.GetString(1),
						read.GetString(2),
						tab);
					index.Owner = tab;
					index.Schema = tab.Schema;
					tab.indexes.Add(index);
				}
				read.Close();
				// Outside SQL Server 2000, each index runs one more query to read is_disabled.
				for (int i = 0; i < tab.indexes.Count; i++) {
					LoadExtProps(tab.indexes[i]);
					if (!db.IsSql2000) {
						read.Close();
						sql = string.Format("select is_disabled from sys.indexes where name='{0}' and object_id=object_id(N'{1}.{2}')", Esc(tab.indexes[i].Name), Esc(tab.QuotedSchema), Esc(tab.QuotedName));
						cmd = OpenCommand(sql, ref read);
						while (read.Read()) {
							string is_disabled = read.GetValue(0).ToString();
							tab.indexes[i].IsDisabled = string.Compare(is_disabled, "True") == 0;
						}
					}
				}
			} catch (Exception ex) {
				db.SetError(ex, sql);
				return false;
			} finally {
				if (read != null && !read.IsClosed) read.Close();
			}
			return true;
		}

		// load all relationship defined on the current table
		public bool LoadRelations(ref TableProps tab) {
			tab.relations.Clear();
			// The positional arguments are table name and then owner, so this first call lists
			// keys in other tables that reference this table (up pass); the second names the
			// foreign-key table explicitly (down pass).
			string sql = string.Format("sp_fkeys '{1}','{0}'", Esc(tab.Schema), Esc(tab.Name));
			try {
				cmd = OpenCommand(sql, ref read);
				AddRelations(read, true, ref tab);

				sql = string.Format("sp_fkeys @fktable_name ='{1}',@fktable_owner ='{0}'", Esc(tab.Schema), Esc(tab.Name));
				cmd = OpenCommand(sql, ref read);
				AddRelations(read, false, ref tab);

			} catch (Exception ex) {
				db.SetError(ex, sql);
				return false;
			} finally {
				if (read != null && !read.IsClosed) read.Close();
			}

			return true;
		}
		// load all columns defined on the current table
		public bool LoadColumnList(ref TableProps tab) {
			bool res = true;
			// load PKs			
			ObservableCollection<string> cols_pk = new ObservableCollection<string>();
			// sp_columns takes the table name first and the owner second; PRECISION, SCALE,
			// NULLABLE and COLUMN_DEF are read from columns 6, 8, 10 and 12.
			string sql = string.Format("sp_columns '{1}','{0}'", Esc(tab.Schema), Esc(tab.Name));
			try {
				cmd = OpenCommand(sql, ref read);
				tab.columns.Clear();

				while (read.Read()) {
					ColumnProps column = new ColumnProps();
					column.Owner = tab;
					column.Name = read.GetString(3);
					column.DataType = read.GetString(5);	// TYPE_NAME - force data type
					column.Size = read.IsDBNull(6) ? "" : read.GetInt32(6).ToString();
					column.NumPrecision = column.Size;
					column.IsNullable = read.GetInt16(10) == 1;
					column.Default = read.IsDBNull(12) ? "" : read.GetString(12);
					column.Description = "";
					column.NumScale = read.IsDBNull(8) ? "" : read.GetInt16(8).ToString();
					column.ViewDMode = true;
					// typeList must already hold this type name (LoadTypesList). User-defined
					// types report their parent type as OriginalDataType.
					DataTypeProps typ = typeList[column.DataType];
					column.OriginalDataType = typ.UserDefined ? typ.ParentName : column.DataType;

					tab.columns.Add(column);
				}
				read.Close();
				// for demo mode, show only half of the columns
				if (C3Settings.lic.uatype == LicData.LICTYPE.DEMO) {
					for (int i = 0; i < tab.columns.Count; i++) {
						// In demo mode a column is shown if it is among the first five or in the
						// first half. With 12 columns, indexes 0 to 5 are shown; with 8 columns,
						// indexes 0 to 4.
						tab.columns[i].ViewDMode = (i < 5) || (i * 2 < tab.columns.Count);
					}
				}

				// load PKs
				sql = string.Format("sp_pkeys '{1}','{0}'", Esc(tab.Schema), Esc(tab.Name));
				cmd = OpenCommand(sql, ref read);
				while (read.Read()) {
					cols_pk.Add(read.GetString(3));
					// NamePK takes the key name from the last row read.
					tab.NamePK = read.GetString(5);
				}
				read.Close();
				for (int i = tab.columns.Count - 1; i >= 0; i--) {
					if (cols_pk.IndexOf(tab.columns[i].Name) >= 0) {
						tab.columns[i].IsPK = true;
					}
				}
				// fill descriptions
				sql = string.Format("SELECT objname,[value],[name] FROM ::fn_listextendedproperty(null,'{0}', '{1}','table','{2}', 'column', null)"
					, db.IsSql2000 ? "user" : "schema", Esc(tab.Schema), Esc(tab.Name));
				// Column-level extended properties: MS_Description fills Description and the
				// others go into the column's ExtProps.
				cmd = OpenCommand(sql, ref read);
				while (read.Read()) {
					string colname = read.GetString(0);
					string desc = read.GetString(1);
					string desc_name = read.GetString(2);
					for (int i = tab.columns.Count - 1; i >= 0; i--) {
						if (tab.columns[i].Name == colname) {
							if (desc_name == "MS_Description")
								tab.columns[i].Description = desc;
							else
								tab.columns[i].ExtProps.Add(desc_name, desc);
							break;
						}
					}
				}
				read.Close();

				if (!db.IsSql2000) {
					// supplemental information for IDENTITY, RULEGUID, DEFAULT, COMPUTED

					sql = string.Format("select sys.columns.name,is_rowguidcol,is_computed,is_filestream,sys.systypes.name,max_length,sys.systypes.usertype from sys.columns,sys.systypes where xtype=system_type_id and usertype<256 and sys.systypes.name<>'sysname' and object_id =object_id(N'{0}.{1}')", Esc(tab.QuotedSchema), Esc(tab.QuotedName));
					cmd = OpenCommand(sql, ref read);
					while (read.Read()) {
						string colname = read.GetString(0);
						for (int i = tab.columns.Count - 1; i >= 0; i--) {
							if (tab.columns[i].Name == colname) {
								tab.columns[i].IsGUID = read.GetBoolean(1);
								tab.columns[i].IsComputed = read.GetBoolean(2);
								tab.columns[i].IsFileStream = read.GetBoolean(3);
								tab.columns[i].OriginalDataType = read.GetString(4);
								tab.columns[i].MaxLength = read.GetInt16(5);
								if (tab.columns[i].OriginalDataType.ToLower().Contains("char")) {
									// max_length is in bytes (two a character for nchar/nvarchar), -1 for max
									string len = tab.columns[i].MaxLength < 0 ? "max" : (tab.columns[i].OriginalDataType.ToLower().StartsWith("n") ? tab.columns[i].MaxLength / 2 : tab.columns[i].MaxLength).ToString();
									tab.columns[i].OriginalDataType = tab.columns[i].OriginalDataType + "(" + len + ")";
								}
								break;
							}
						}
					}
					read.Close();

					sql = string.Format("select name, CAST(seed_value as Integer), CAST(increment_value as Integer), is_not_for_replication from sys.identity_columns where object_id=object_id(N'{0}.{1}')", Esc(tab.QuotedSchema), Esc(tab.QuotedName));
					cmd = OpenCommand(sql, ref read);
					while (read.Read()) {
						string colname = read.GetString(0);
						for (int i = tab.columns.Count - 1; i >= 0; i--) {
							if (tab.columns[i].Name == colname) {
								// Seed and increment are cast to int in the query; when either is
								// null, 1 is stored.
								tab.columns[i].SeedValue = read.IsDBNull(1) ? 1 : read.GetInt32(1);
								tab.columns[i].IncValue = read.IsDBNull(2) ? 1 : read.GetInt32(2);
								tab.columns[i].IsNotForReplication = (!read.IsDBNull(3)) && read.GetBoolean(3);
								break;
							}
						}
					}
					read.Close();

					for (int i = tab.columns.Count - 1; i >= 0; i--) {
						if (tab.columns[i].IsComputed) {
							// Each computed column runs its own query for its definition text.
							sql = string.Format("select definition from sys.computed_columns where name='{0}' and object_id=object_id(N'{1}.{2}')", Esc(tab.columns[i].Name), Esc(tab.QuotedSchema), Esc(tab.QuotedName));
							cmd = OpenCommand(sql, ref read);
							while (read.Read()) {
								tab.columns[i].ComputedText = read.GetString(0);
							}
							read.Close();
						}
					}
				}
			} catch (Exception ex) {
				db.SetError(ex, sql);
				res = false;
			} finally {
				if (read != null && !read.IsClosed) read.Close();
			}
			return res;
		}
		// load all constraints defined on the current table
		public bool LoadTableChecks(ref TableProps tab) {
			tab.checks.Clear();
			bool res = true;
			string sql = string.Format("sp_helpconstraint '{0}.{1}'", Esc(tab.QuotedSchema), Esc(tab.QuotedName));
			try {
				cmd = OpenCommand(sql, ref read);
				// sp_helpconstraint first returns a result set naming the object, so NextResult
				// moves to the constraint rows.
				read.NextResult();
				while (read.Read()) {
					string def_cons = read.GetString(0);
					// Only column-level checks match; "CHECK on column Price" yields column
					// "Price", compared without regard to case, and all other constraint types are
					// skipped.
					if (def_cons.StartsWith("check on column ", StringComparison.InvariantCultureIgnoreCase)) {
						string col = def_cons.Substring("check on column ".Length);
						string constname = read.GetString(1);
						// 0->constraint_type, 1->constraint_name, 2->delete_action, 3->update_action, 4->status_enabled, 5->status_for_replication, 6->constraint_keys
						string chkdef = read.GetString(4);
						string constraint = read.GetString(6);
						tab.checks.Add(new CheckConstraint(constname, col, constraint, chkdef, tab));
						// The constraint text and name are also copied onto the matching column
						// when columns are loaded.
						if (tab.columns != null) for (int i = 0; i < tab.columns.Count; i++ ) {
							if (tab.columns[i].Name == col) {
								tab.columns[i].Check = constraint;
								tab.columns[i].CheckName = constname;
								break;
							}
						}
					}
				}
				read.Close();
				foreach (CheckConstraint check in tab.checks) {
					LoadExtProps(check);
				}
			} catch (Exception ex) {
				res = false;
				db.SetError(ex, sql);
			} finally {
				if (read != null && !read.IsClosed) read.Close();
			}
			return res;
		}
		#region main functions
		// load full table detail
		public void LoadTableDetails(ref TableProps tab) {
			// Runs once per table because bDetailsLoaded is set at the end, even when some loaders
			// failed. Failures are logged and loading continues. Columns load before dependencies
			// and privileges because later steps match against tab.columns. Space, relations,
			// checks, indexes and triggers run only when ObjectType is "table", ignoring case, so
			// views skip them.
			if (!tab.bDetailsLoaded) {
				LoadExtProps(tab);
				tab.LoadCreateDate(db);
				if (!LoadColumnList(ref tab)) C3Settings.log.Write(db);
				if (!LoadTableDepends(ref tab)) C3Settings.log.Write(db);

				if (string.Compare(tab.ObjectType, "table", true) == 0) {
					// these objects are designed for tables only
					if (!LoadTableSpaceUsage(ref tab)) C3Settings.log.Write(db);
					if (!LoadRelations(ref tab)) C3Settings.log.Write(db);
					if (!LoadTableChecks(ref tab)) C3Settings.log.Write(db);
					if (!LoadIndexes(ref tab)) C3Settings.log.Write(db);
					if (!LoadTriggers(ref tab)) C3Settings.log.Write(db);
				}
				if (!LoadTablePriveleges(ref tab)) C3Settings.log.Write(db);
				tab.bDetailsLoaded = true;
			}
		}

		#endregion
	}
}
