// Stand-in for Unity's UnityWebRequestAsyncOperation (UnityEngine.Networking): the AsyncOperation of a
// sent UnityWebRequest; done when the request is (never in the frame of the send), completed fires then.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest m_Request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            m_Request = request;
        }

        public UnityWebRequest webRequest
        {
            get { return m_Request; }
        }

        public override bool isDone
        {
            get { return m_Request.CheckDone(); }
        }

        public override float progress
        {
            get { return isDone ? 1f : 0f; }
        }
    }
}
