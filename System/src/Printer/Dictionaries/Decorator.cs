/*
 * Holds a private STA-marked routine that passes its string array to a new
 * HelperConnectionWorker's SetReponse and returns that result as an int. Loading the type calls
 * DicObserverStrategy.InvokeReg first.
 */
using System;
using System.Windows;
using Printer.Applications;
using Printer.Strategies;
using System.Facades.Links;
using Utils;
using System.Workers;

namespace Printer.Dictionaries
{
    class Decorator
    {
        #region Schema Implementing Procedural Interface

        [STAThread]
        private static int PrintConnection(String[] init)
        {
            return (Int32)new HelperConnectionWorker().SetReponse(init);
        }
        #endregion   

        public Decorator() { }

        /// <summary>
        /// Runs InvokeReg once, before the first Decorator is constructed or PrintConnection is
        /// reached.
        /// </summary>
        static Decorator()
        {
            DicObserverStrategy.InvokeReg();
        }
    }
}
