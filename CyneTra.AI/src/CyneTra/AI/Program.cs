/*
 * Builds an MLModelInfo from the command line and runs the main form with it. args[0] is an
 * integer model type, args[1] is a mode word turned into a tab index, and args[2] replaces the
 * default model location. Any argument left out keeps its default.
 */
using System;
using System.Windows.Forms;
using CyneTra.AI;

namespace CyneTra.AI
{
    static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // To customize application configuration such as set high DPI settings or default font,
            // see https://aka.ms/applicationconfiguration.
            ApplicationConfiguration.Initialize();

            MLModelInfo modelInfo = new MLModelInfo();
            modelInfo.ModelLocation = @"C:\Model\WaterLeakage\WaterLeakage.Water";

            if(args.Length > 0)
            {
                // Convert.ToInt32 throws on text that is not a number, and an integer outside the
                // enum is cast without a check.
                modelInfo.ModelType = (MLModelType)Convert.ToInt32(args[0]);
            }
            if (args.Length > 1)
            {
                int retValue = 0;
                // A word that is not in the list falls to 0, the same as "Auto". For example,
                // "PFI" gives 3.
                switch (args[1])
                {
                    case "Auto":
                        retValue = 0;
                        break;
                    case "Continue":
                        retValue = 1;
                        break;
                    case "Predict":
                        retValue = 2;
                        break;
                    case "PFI":
                        retValue = 3;
                        break;
                    default:
                        retValue = 0;
                        break;
                }
                modelInfo.MLTab = retValue;
            }
            if (args.Length > 2)
                modelInfo.ModelLocation = @args[2];

            frmMain frmMain = new frmMain(modelInfo);
            // If Init returns false, the program exits without showing the form.
            if (!frmMain.Init())
                return;

            Application.Run(frmMain);

        }
    }
}
