/*
 * Abstract base for table files whose Reload always throws NotSupportedException instead of
 * reloading.
 */
using System;
using System.Reflection;
using CyneRex.InterfacesLibrary.ProjectModel;

namespace CyneRex.FileManager.Table
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public abstract class AbstractTableFile : IZennoTable
    {
        /// <summary>
        /// Not virtual, so subclasses inherit this throwing behaviour; callers must expect
        /// NotSupportedException.
        /// </summary>
        public bool Reload()
        {
            throw new NotSupportedException("Only GoogleSpreadsheetV4 can be reloaded");
        }

        protected AbstractTableFile()
        {
        }
    }
}
