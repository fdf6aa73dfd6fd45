/*
 * Event argument carrying one ECMData reading, stored at construction and returned by GetData.
 */
using System;

namespace ECMServer
{
    public class powerEventArgs : EventArgs
    {
        private ECMData m_data;

        public powerEventArgs(ECMData d)
        {
            m_data = d;
        }

        public ECMData GetData
        {
            get { return m_data; }
        }
    }
}
