/*
 * Base for writers that build a new container file. The constructor opens the output for writing,
 * truncating any existing file. AddFiles then passes the complete name list to PrepareHeader and
 * feeds each file to AddFile in that same order. Disposing closes the output, which must happen
 * before the result is moved into place.
 */
using System;
using System.Collections.Generic;

namespace Valvilio.NED
{
    public abstract class ContainerCreator : IDisposable
    {
        public BaseFile cf;

        public ContainerCreator(string name)
        {
            cf = FileOperations.OpenFileWrite(name);
        }

        public abstract void PrepareHeader(List<string> newfiles);
        public abstract void AddFile(BaseFile f);
        public abstract string ValidateName(string name);

        ~ContainerCreator()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                cf.Dispose();
            }

            disposed = true;
        }
    }
}
