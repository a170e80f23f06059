/*
 * xUnit checks of the login call and the package record calls, run against a Python script
 * listening on port 14334. The server fixture starts the script once for the test class and waits
 * until the port accepts connections. Each test saves its own packages and keeps the ids it gets
 * back, so no test relies on rows that another test left behind.
 */
using System;using System.Collections.Generic;using System.Diagnostics;using System.IO;using System.Linq;using System.Net.Sockets;using Xunit;

namespace elterio.tests
{
    // Starts the SQL Server stand-in on the port that testhost.dll.config names, and ends it.
    public class server : IDisposable
    {
        private Process p;
        public server()
        {
            // Four levels up from the build output folder is taken to be the folder holding
            // stubs/, which the script path is relative to.
            string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
            p = Process.Start(new ProcessStartInfo("python3", "stubs/sqlserver.py 14334") { WorkingDirectory = root });
            // Polls every 100 ms; the when filter retries while i is 0 to 99, so the
            // SocketException from try 100 escapes after about ten seconds.
            for (int i = 0; ; i++)
            {
                try { new TcpClient("127.0.0.1", 14334).Dispose(); return; }
                catch (SocketException) when (i < 100) { System.Threading.Thread.Sleep(100); }
            }
        }
        public void Dispose()
        {
            p.Kill();
            p.Dispose();
        }
    }
    public class jobs : IClassFixture<server>
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own clspac.
        /// </summary>
        private clspac c = new clspac();
        private static clspacprp package(string name)
        {
            clspacprp p = new clspacprp();
            // A 5000-character pabt checks that long text comes back whole.
            p.pname = name; p.ppic = "p.jpg"; p.pabt = new string('a', 5000); p.psch = "sch"; p.pinc = "inc"; p.pdur = "dur"; p.pex = "ex";
            return p;
        }
        private static string fields(clspacprp p)
        {
            // Joins all eight fields with "|" so that one Assert.Equal compares a whole record.
            return string.Join("|", p.pid, p.pname, p.ppic, p.pabt, p.psch, p.pinc, p.pdur, p.pex);
        }
        [Fact]
        public void logincheck_gives_1_only_for_a_stored_user_name_and_password()
        {
            clslog l = new clslog();
            Assert.Equal(1, l.logincheck("admin", "admin"));
            Assert.Equal(0, l.logincheck("admin", "wrong"));
        }
        [Fact]
        public void save_rec_gives_the_new_id_and_a_null_field_comes_back_empty()
        {
            clspacprp p = package("saved");
            p.pex = null;
            int id = c.save_rec(p);
            // p.pid is still 0, so a second save of the same object must still give a new id.
            Assert.NotEqual(id, c.save_rec(p));
            clspacprp f = Assert.Single(c.find_reck(id));
            Assert.Equal("saved", f.pname);
            Assert.Equal("", f.pex);
        }
        [Fact]
        public void display_rec_lists_every_package_by_id_with_its_columns_in_order()
        {
            // The non-ASCII letters and the ampersand must come back unchanged.
            clspacprp p = package("Zürich & Genève");
            p.pid = c.save_rec(p);
            int other = c.save_rec(package("other"));
            List<clspacprp> l = c.display_rec();
            Assert.Equal(fields(p), fields(l.Single(x => x.pid == p.pid)));
            Assert.Contains(l, x => x.pid == other);
            // Comparing the ids with a sorted copy of themselves requires the list to be in
            // ascending pid order.
            Assert.Equal(l.Select(x => x.pid).OrderBy(x => x), l.Select(x => x.pid));
        }
        [Fact]
        public void find_reck_gives_that_package_or_an_empty_list()
        {
            int id = c.save_rec(package("one"));
            c.save_rec(package("two"));
            Assert.Equal("one", Assert.Single(c.find_reck(id)).pname);
            // An id that was never saved must give an empty list, not an exception.
            Assert.Empty(c.find_reck(-1));
        }
        [Fact]
        public void update_rec_overwrites_every_field()
        {
            clspacprp p = package("old");
            p.pid = c.save_rec(p);
            p.pname = "new"; p.ppic = "n.jpg"; p.pabt = "n abt"; p.psch = "n sch"; p.pinc = "n inc"; p.pdur = "n dur"; p.pex = "n ex";
            c.update_rec(p);
            Assert.Equal(fields(p), fields(Assert.Single(c.find_reck(p.pid))));
        }
        [Fact]
        public void del_rec_removes_only_that_package()
        {
            clspacprp p = package("gone");
            p.pid = c.save_rec(p);
            int kept = c.save_rec(package("kept"));
            c.del_rec(p);
            Assert.Empty(c.find_reck(p.pid));
            Assert.Single(c.find_reck(kept));
        }
    }
}
