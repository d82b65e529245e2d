// Stand-in for Unity's UploadHandler and UploadHandlerRaw (UnityEngine.Networking): the body a
// UnityWebRequest sends, with its content type.
using System;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;

        internal UploadHandler() { }

        public byte[] data
        {
            get { return m_Data; }
        }

        public string contentType { get; set; }

        public float progress { get; internal set; }

        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            m_Data = data;
        }
    }
}
