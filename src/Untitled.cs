/*
 * Runs SQL Server stored procedures for a login check and for adding, changing, deleting and
 * reading package records, using the connection string named "dbConnection". Plain property
 * classes carry the values in and out. Each data class gets its own SqlConnection from clscon.
 * Every method opens that connection if it is closed, runs one command, then disposes the command
 * and closes the connection in finally, so each call starts and ends with the connection closed.
 */
using System;using System.Data;using System.Data.SqlClient;using System.Configuration;

namespace elterio
{
    /// <summary>
    /// The constructor only sets the connection string and does not open it. If the "dbConnection"
    /// entry is missing, the indexer returns null and reading ConnectionString throws, so no
    /// derived class can be built.
    /// </summary>
    public abstract class clscon
    {
        protected SqlConnection con=new SqlConnection();
        public clscon()
        {
            con.ConnectionString = ConfigurationManager.ConnectionStrings["dbConnection"].ConnectionString;
        }
    }
    /// <summary>
    /// Holds a user name and password pair for intlog, with no checks; null and empty values are
    /// kept as given.
    /// </summary>
    public class clslogprp : intlog
    {
        private string p_u, p_p;
        public string uname
        {
            get { return p_u; }
            set { p_u = value; }
        }
        public string upass
        {
            get { return p_p; }
            set { p_p = value; }
        }
    }
    /// <summary>
    /// One package row: pid is read from column 0 and the seven strings from columns 1 to 7, in the
    /// order their properties are declared.
    /// </summary>
    public class clspacprp : intpac
    {
        private int p_id;private string p_name, p_pic, p_abt, p_sch, p_inc, p_dur, p_ex;
        public int pid
        {
            get { return p_id; }
            set { p_id = value; }
        }
        public string pname
        {
            get { return p_name; }
            set { p_name = value; }
        }
        public string ppic
        {
            get { return p_pic; }
            set { p_pic = value; }
        }
        public string pabt
        {
            get { return p_abt; }
            set { p_abt = value; }
        }
        public string psch
        {
            get { return p_sch; }
            set { p_sch = value; }
        }
        public string pinc
        {
            get { return p_inc; }
            set { p_inc = value; }
        }
        public string pdur
        {
            get { return p_dur; }
            set { p_dur = value; }
        }
        public string pex
        {
            get { return p_ex; }
            set { p_ex = value; }
        }
    }
    public class clslog : clscon
    {
        /// <summary>
        /// Returns the integer from the procedure's RETURN statement; what each number means is
        /// decided by the procedure. Because the parameters are VarChar(50), strings longer than 50
        /// characters are cut to 50 before they are sent.
        /// </summary>
        public int logincheck(string u, string p)
        {
            // Opening an already open connection throws InvalidOperationException, so it is opened
            // only when closed.
            if(con.State == ConnectionState.Closed)
            {
                con.Open();
            }
            SqlCommand cmd = new SqlCommand("logincheck", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@u", SqlDbType.VarChar, 50).Value = u;
            cmd.Parameters.Add("@p", SqlDbType.VarChar, 50).Value = p;
            cmd.Parameters.Add("@ret", SqlDbType.Int);
            // SQL Server fills a ReturnValue parameter only after execution, so it is read after
            // ExecuteNonQuery. A procedure without an explicit RETURN value gives 0.
            cmd.Parameters["@ret"].Direction = ParameterDirection.ReturnValue;
            try
            {
                cmd.ExecuteNonQuery();
                return Convert.ToInt32(cmd.Parameters["@ret"].Value);
            }
            finally
            {
                // Closing also when the command throws gives the connection back to the pool.
                cmd.Dispose();
                con.Close();
            }
        }
    }
    public class clspac:clscon
    {
        /// <summary>
        /// Sends every field except pid and returns the procedure's RETURN value. A property left
        /// null is not sent at all, so the procedure then uses that parameter's default or fails if
        /// it has none.
        /// </summary>
        public int save_rec(clspacprp p)
        {
            if(con.State==ConnectionState.Closed)
            {
                con.Open();
            }
            SqlCommand cmd = new SqlCommand("inspacka", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@name", SqlDbType.VarChar, 150).Value = p.pname;
            cmd.Parameters.Add("@pic", SqlDbType.VarChar, 50).Value = p.ppic;
            cmd.Parameters.Add("@abt", SqlDbType.NText).Value = p.pabt;
            cmd.Parameters.Add("@sch", SqlDbType.NText).Value = p.psch;
            cmd.Parameters.Add("@inc", SqlDbType.NText).Value = p.pinc;
            cmd.Parameters.Add("@dur", SqlDbType.NText).Value = p.pdur;
            cmd.Parameters.Add("@ex", SqlDbType.NText).Value = p.pex;
            // The ReturnValue direction is set on the object returned by Add, so "@r" can be read
            // back by name after execution.
            cmd.Parameters.Add("@r", SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
            try
            {
                cmd.ExecuteNonQuery();
                return Convert.ToInt32(cmd.Parameters["@r"].Value);
            }
            finally
            {
                cmd.Dispose();
                con.Close();
            }
        }
        public void update_rec(clspacprp p)
        {
            if (con.State == ConnectionState.Closed)
            {
                con.Open();
            }
            SqlCommand cmd = new SqlCommand("updpac", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = p.pid;
            cmd.Parameters.Add("@name", SqlDbType.VarChar, 150).Value = p.pname;
            cmd.Parameters.Add("@pic", SqlDbType.VarChar, 50).Value = p.ppic;
            cmd.Parameters.Add("@abt", SqlDbType.NText).Value = p.pabt;
            cmd.Parameters.Add("@sch", SqlDbType.NText).Value = p.psch;
            cmd.Parameters.Add("@inc", SqlDbType.NText).Value = p.pinc;
            cmd.Parameters.Add("@dur", SqlDbType.NText).Value = p.pdur;
            cmd.Parameters.Add("@ex", SqlDbType.NText).Value = p.pex;
            try
            {
                cmd.ExecuteNonQuery();
            }
            finally
            {
                cmd.Dispose();
                con.Close();
            }
        }
        /// <summary>
        /// Only p.pid is sent, and the other properties of p are ignored.
        /// </summary>
        public void del_rec(clspacprp p)
        {
            if (con.State == ConnectionState.Closed)
            {
                con.Open();
            }
            SqlCommand cmd = new SqlCommand("delpac", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = p.pid;
            try
            {
                cmd.ExecuteNonQuery();
            }
            finally
            {
                cmd.Dispose();
                con.Close();
            }
        }
        /// <summary>
        /// Builds a new list from every row the procedure returns, and returns an empty list when
        /// there are no rows. Columns are read by position, so the procedure must return id, name,
        /// pic, abt, sch, inc, dur and ex in that order.
        /// </summary>
        public System.Collections.Generic.List<clspacprp> display_rec()
        {
            if (con.State == ConnectionState.Closed)
            {
                con.Open();
            }
            SqlCommand cmd = new SqlCommand("dispac", con);
            cmd.CommandType = CommandType.StoredProcedure;
            try
            {
                SqlDataReader dr = cmd.ExecuteReader();
                System.Collections.Generic.List<clspacprp> l=new System.Collections.Generic.List<clspacprp>();
                while(dr.Read())
                {
                    clspacprp p=new clspacprp();
                    // A NULL id makes Convert.ToInt32 throw, while a NULL text column becomes ""
                    // through DBNull.ToString.
                    p.pid = Convert.ToInt32(dr[0]);
                    p.pname = dr[1].ToString();
                    p.ppic = dr[2].ToString();
                    p.pabt = dr[3].ToString();
                    p.psch = dr[4].ToString();
                    p.pinc = dr[5].ToString();
                    p.pdur = dr[6].ToString();
                    p.pex = dr[7].ToString();
                    l.Add(p);
                }
                // If reading throws, this line is skipped, and closing the connection in finally
                // also closes the reader.
                dr.Close();
                return l;
            }
            finally
            {
                cmd.Dispose();
                con.Close();
            }

        }
        /// <summary>
        /// Returns a list with zero or one package. If the procedure returns several rows, only the
        /// first is read.
        /// </summary>
        public System.Collections.Generic.List<clspacprp> find_reck(int pid)
        {
            if (con.State == ConnectionState.Closed)
            {
                con.Open();
            }
            SqlCommand cmd = new SqlCommand("findpack", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = pid;
            try
            {
                SqlDataReader dr = cmd.ExecuteReader();
                System.Collections.Generic.List<clspacprp> l = new System.Collections.Generic.List<clspacprp>();
                // For example, an id with no matching row leaves HasRows false, so the empty list
                // is returned.
                if(dr.HasRows)
                {
                    dr.Read();
                    clspacprp p = new clspacprp();
                    p.pid = Convert.ToInt32(dr[0]);
                    p.pname = dr[1].ToString();
                    p.ppic = dr[2].ToString();
                    p.pabt = dr[3].ToString();
                    p.psch = dr[4].ToString();
                    p.pinc = dr[5].ToString();
                    p.pdur = dr[6].ToString();
                    p.pex = dr[7].ToString();
                    l.Add(p);
                }
                dr.Close();
                return l;
            }
            finally
            {
                cmd.Dispose();
                con.Close();
            }
        }
    }
    //interface - logincheck 
    public interface intlog
    {
        /// <summary>
        /// Login values that clslogprp implements.
        /// </summary>
        string uname { get; set; }
        string upass { get; set; }
    }
    //interface - package
    public interface intpac
    {
        int pid { get; set; }
        string pname { get; set; }
        string ppic { get; set; }
        string pabt { get; set; }
        string psch { get; set; }
        string pinc { get; set; }
        string pdur { get; set; }
        string pex { get; set; }
    }
}
