// Stand-in for Unity's AsyncOperation and its request types (ResourceRequest, AssetBundleRequest,
// AssetBundleCreateRequest): done when the stand-in says so (SetDone) or at a later frame
// (CompleteAtFrame, run by PlayerLoop); completed fires once when done.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        static readonly List<AsyncOperation> s_Pending = new List<AsyncOperation>();

        bool m_IsDone;
        float m_Progress;
        int m_DoneAtFrame = -1;
        Action<AsyncOperation> m_Completed;

        public AsyncOperation() { }

        public virtual bool isDone { get { return m_IsDone; } }

        public virtual float progress { get { return m_IsDone ? 1f : m_Progress; } }

        public int priority { get; set; }

        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_IsDone) value(this);
                else m_Completed += value;
            }
            remove { m_Completed -= value; }
        }

        internal void SetProgress(float value) { m_Progress = value; }

        // Marks the operation done and fires completed.
        internal void SetDone()
        {
            if (m_IsDone) return;
            m_IsDone = true;
            m_Progress = 1f;
            Action<AsyncOperation> handlers = m_Completed;
            m_Completed = null;
            if (handlers == null) return;
            try
            {
                handlers(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // Done at the start of the frame after the current one (or of the given frame).
        internal void CompleteAtFrame(int frame)
        {
            m_DoneAtFrame = frame;
            s_Pending.Add(this);
        }

        internal void CompleteNextFrame()
        {
            CompleteAtFrame(Time.frameCount + 1);
        }

        // PlayerLoop, at the start of each frame.
        internal static void ProcessDue()
        {
            if (s_Pending.Count == 0) return;
            List<AsyncOperation> due = new List<AsyncOperation>();
            s_Pending.RemoveAll(op =>
            {
                if (op.m_DoneAtFrame <= Time.frameCount) { due.Add(op); return true; }
                return false;
            });
            foreach (AsyncOperation op in due) op.SetDone();
        }

        internal static void Clear()
        {
            s_Pending.Clear();
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;

        public Object asset { get { return m_Asset; } }
    }

    public class AssetBundleRequest : ResourceRequest
    {
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle m_AssetBundle;

        public AssetBundle assetBundle { get { return m_AssetBundle; } }
    }
}
