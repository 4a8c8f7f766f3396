using System;

namespace TorvavoInplaceEdit
{
    // The open in-place editor registers how it ends: true keeps the typed value.
    public class InplaceEditManager
    {
        public static readonly InplaceEditManager Instance = new InplaceEditManager();

        public void Register(Action<bool> close)
        {
            m_close = close;
        }

        public void Close(bool commit)
        {
            Action<bool> close = m_close;
            m_close = null;
            if (close != null)
            {
                close(commit);
            }
        }

        private Action<bool> m_close;
    }
}
