/*
 * Reads four command-line arguments into shared static fields and runs one SQL Server login check,
 * whose result file is placed using the first argument as a path prefix.
 */
using System;
using System.Linq;

namespace SQLInstanceValidation
{
    class Program
    {

        public class Globals
        {
            public static string instanciaBDADD = "";
            public static string usuarioBDADD = "";
            public static string passBDADD = "";
            public static string rutaApp = "";
        }

        static void Main(string[] args)
        {
            // With fewer than four arguments it exits without writing any result file.
            if (args.Count() <= 3) { return; }
            Program.Globals.rutaApp = args[0];
            Program.Globals.instanciaBDADD = args[1];
            Program.Globals.usuarioBDADD = args[2];
            Program.Globals.passBDADD = args[3];
            SqlProvider sqlProv = new SqlProvider(Globals.instanciaBDADD, Globals.usuarioBDADD, Globals.passBDADD);
            sqlProv.validateInstanceInfo();
        }
    }
}
