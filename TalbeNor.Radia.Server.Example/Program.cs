/*
 * Lists or edits instances of an export from the command line. With one argument it walks every
 * domain, class and instance of the loaded RDUFile, printing each FDCI path and the path each of
 * its connections resolves to. With three arguments it finds one instance by FDCI path, opens the
 * editor dialog on it, and saves the export to the new base path only after OK.
 */
using System;
using System.Windows.Forms;
using TalbeNor.Radia.Server.GUI;
using TalbeNor.Radia.Server.RadDbUtil;

namespace TalbeNor.Radia.Server.Example
{
    /// <summary>
    /// Prints every instance of an export with its connections. Given also an FDCI path and a new
    /// base path, edits that instance in the editor dialog and, on OK, saves the export there.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms dialogs need the main thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Exit codes: 2 for a wrong argument count, 1 for an unknown instance or a dialog not
            // closed with OK, 0 for success.
            if (args.Length != 1 && args.Length != 3)
            {
                Console.Error.WriteLine("usage: TalbeNor.Radia.Server.Example.exe <export base path> [<FDCI path> <new base path>]");
                return 2;
            }
            RDUFile export = new RDUFile(args[0]);
            if (args.Length == 1)
            {
                foreach (var classes in export.Domains.Values)
                    foreach (var instances in classes.Values)
                        foreach (RDUInstance inst in instances.Values)
                        {
                            Console.WriteLine(inst.FDCIPath);
                            foreach (string connection in inst.Connections)
                                Console.WriteLine("    -> " + RDUInstance.getFdciPathFromConnection(inst, connection));
                        }
                return 0;
            }

            RDUInstance instance = export.getInstanceByFdci(args[1]);
            if (instance == null)
            {
                Console.Error.WriteLine("no instance " + args[1]);
                return 1;
            }
            using (RadiaInstanceEditorDialog dialog = new RadiaInstanceEditorDialog(instance))
            {
                // Cancel or closing the window returns 1 before anything is written.
                if (dialog.ShowDialog() != DialogResult.OK)
                    return 1;
            }
            export.saveToNewFile(args[2]);
            Console.WriteLine("saved " + args[2]);
            return 0;
        }
    }
}
