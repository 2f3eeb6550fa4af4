/*
 * Hosts an STA entry method that runs a new Param's AwakeParam with the command-line arguments and
 * returns its result cast to int.
 */
using System;
using System.Windows;
using Utils;

namespace System.Adapter
{
	class PredicateSetterAdapter
    {
        #region エントリーポイント

		[STAThread]
        static int InitClass(string[] last) => (int)new Printer.Definitions.Param().AwakeParam(last);

        #endregion
    }
}
