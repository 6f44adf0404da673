using System;

namespace BLL
{
    /// <summary>Base of the business-logic classes: disposable, and the door to the language string table.</summary>
    public class BllDisposable : IDisposable
    {
        protected string getlangvalue(int tnId)
        {
            return jalletro.StringTable.Get(tnId);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool tlDisposing)
        {
        }
    }
}
