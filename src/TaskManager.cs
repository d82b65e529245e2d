using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs coroutines as tasks that can be waited on (Complete) and stopped, on its own object so
/// that they do not depend on the object that made them.
/// </summary>
public class TaskManager : Singleton<TaskManager>
{
	/// <summary>
	/// A coroutine run by the TaskManager. It starts when it is created; Start only adds a callback
	/// for its end (called at once if it has already ended).
	/// </summary>
	public class Task
	{
		private readonly IEnumerator m_Routine;
		private MonoBehaviour m_Runner;
		private Coroutine m_Coroutine;
		private bool m_Started;
		private bool m_Stopped;
		private Action m_OnFinished;

		/// <summary>
		/// True once the coroutine has run to its end or has been stopped.
		/// </summary>
		public bool Complete { get; private set; }

		public Task(IEnumerator routine)
		{
			m_Routine = routine;
		}

		public void Start()
		{
			if (m_Started)
			{
				return;
			}
			m_Started = true;
			m_Runner = TaskManager.Instance;
			m_Coroutine = m_Runner.StartCoroutine(Run());
		}

		/// <summary>
		/// Starts the task if it has not started, and calls onFinished when it runs to its end.
		/// </summary>
		public void Start(Action onFinished)
		{
			if (Complete)
			{
				if (!m_Stopped && onFinished != null)
				{
					onFinished();
				}
				return;
			}
			m_OnFinished += onFinished;
			Start();
		}

		public void Stop()
		{
			if (Complete)
			{
				return;
			}
			m_Stopped = true;
			Complete = true;
			// The runner may already be gone (a restart destroys it), which stops the coroutine too.
			if (m_Coroutine != null && m_Runner != null)
			{
				m_Runner.StopCoroutine(m_Coroutine);
			}
		}

		private IEnumerator Run()
		{
			// Each step of the routine is passed on, so nested coroutines and waits work as usual.
			while (!m_Stopped && m_Routine.MoveNext())
			{
				yield return m_Routine.Current;
			}
			if (m_Stopped)
			{
				yield break;
			}
			Complete = true;
			if (m_OnFinished != null)
			{
				m_OnFinished();
			}
		}
	}

	/// <summary>
	/// Makes a task for the coroutine and starts it.
	/// </summary>
	public Task CreateTask(IEnumerator routine)
	{
		Task task = new Task(routine);
		task.Start();
		return task;
	}
}
