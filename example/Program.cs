/*
 * Runs the package calls once, end to end. Main checks the login from the two command-line
 * arguments and stops on a 0 result. Otherwise it saves one package, keeps the returned id in that
 * object and passes the same object or id to every later call. show prints each returned list.
 */
using System;using System.Collections.Generic;

namespace elterio
{
    // The library's example: checks the login given as the two arguments, then adds, lists, finds,
    // updates and deletes a package, printing what each call gives back.
    class example
    {
        /// <summary>
        /// Prints the count, then one line per package with five of its fields; pabt, psch and pinc
        /// are left out.
        /// </summary>
        static void show(string call, List<clspacprp> l)
        {
            Console.WriteLine(call + ": " + l.Count + " package(s)");
            foreach (clspacprp p in l)
            {
                Console.WriteLine("  " + p.pid + " | " + p.pname + " | " + p.ppic + " | " + p.pdur + " | " + p.pex);
            }
        }
        static void Main(string[] args)
        {
            // There is no check on args.Length, so running with fewer than two arguments throws
            // IndexOutOfRangeException before any call.
            int ret = new clslog().logincheck(args[0], args[1]);
            Console.WriteLine("logincheck: " + ret);
            if (ret == 0)
            {
                Console.WriteLine("Wrong user name or password.");
                return;
            }
            clspac c = new clspac();
            clspacprp p = new clspacprp();
            p.pname = "Alpine lakes"; p.ppic = "lakes.jpg"; p.pabt = "A week by the lakes."; p.psch = "Day 1: arrival";
            p.pinc = "Hotel, breakfast"; p.pdur = "7 days"; p.pex = "Boat trip";
            // Storing the returned id in p.pid lets update_rec and del_rec, which take the whole
            // object, and find_reck address the saved row.
            p.pid = c.save_rec(p);
            Console.WriteLine("save_rec: " + p.pid);
            show("display_rec", c.display_rec());
            show("find_reck(" + p.pid + ")", c.find_reck(p.pid));
            // Only pdur changes, so the next lookup should differ from the first one only in
            // showing "8 days".
            p.pdur = "8 days";
            c.update_rec(p);
            show("update_rec, then find_reck(" + p.pid + ")", c.find_reck(p.pid));
            c.del_rec(p);
            show("del_rec, then find_reck(" + p.pid + ")", c.find_reck(p.pid));
        }
    }
}
