using System;

namespace GxIAPINET
{
    /// <summary>
    /// Every error of the library: a status code (GX_STATUS_LIST, or the driver's own) and its
    /// text.
    /// </summary>
    public class CGalaxyException : Exception
    {
        private int m_nErrorCode;

        public CGalaxyException(int nErrorCode, string strErrorMsg)
            : base(strErrorMsg)
        {
            m_nErrorCode = nErrorCode;
        }

        public CGalaxyException(GX_STATUS_LIST emStatus, string strErrorMsg)
            : this((int)emStatus, strErrorMsg)
        {
        }

        public int GetErrorCode()
        {
            return m_nErrorCode;
        }
    }
}
