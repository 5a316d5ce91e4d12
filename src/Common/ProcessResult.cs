/*
 * Holds captured process output as lines plus error text, and StandardOutput joins the lines with
 * newlines on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorderia.Merger.Code.Common
{
    internal class ProcessResult
    {
        public string StandardOutput => string.Join(Environment.NewLine, StandardOutputLines);

        public IList<string> StandardOutputLines { get; set; }

        public string StandardError { get; set; }
    }
}
