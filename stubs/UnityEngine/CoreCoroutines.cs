// Stand-in for the Unity engine: coroutine handles and the things a coroutine can wait for.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	// Implemented by yield instructions that finish on their own (WWW, AsyncOperation).
	internal interface IEngineWaitable { bool EngineIsDone { get; } }

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public class AsyncOperation : YieldInstruction, IEngineWaitable
	{
		public bool isDone { get; internal set; }
		/// <summary>
		/// Only ever 0 or 1 in this stub, unlike Unity, which reports fractional progress while the
		/// operation runs.
		/// </summary>
		public float progress => isDone ? 1f : 0f;
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
		bool IEngineWaitable.EngineIsDone => isDone;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { NextFrame, Seconds, FixedUpdate, EndOfFrame, Routine, Waitable }

		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal string m_methodName;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal bool m_done;
		internal Wait m_wait;
		internal int m_waitFrame;        // frame of the last yield: never resumed in that same frame
		internal double m_resumeAt;
		internal Coroutine m_waitRoutine;
		internal IEngineWaitable m_waitable;

		internal Coroutine() { }

		// Runs the routine up to its next yield and records what it waits for.
		internal void Step()
		{
			while (!m_done)
			{
				if (m_owner == null || !m_owner.gameObject.activeInHierarchy) { m_done = true; break; }
				IEnumerator top = m_stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (System.Exception e) { Debug.LogException(e); m_done = true; break; }
				if (m_done) break;
				if (!moved)
				{
					m_stack.Pop();
					if (m_stack.Count == 0) { m_done = true; break; }
					continue;
				}
				object y = top.Current;
				m_waitFrame = Engine.FrameCount;
				if (y is Coroutine co)
				{
					if (co.m_done) continue;
					m_wait = Wait.Routine; m_waitRoutine = co;
				}
				else if (y is IEngineWaitable w)
				{
					if (w.EngineIsDone) { m_wait = Wait.NextFrame; return; }
					m_wait = Wait.Waitable; m_waitable = w;
				}
				else if (y is IEnumerator nested) { m_stack.Push(nested); continue; }
				else if (y is WaitForSeconds s) { m_wait = Wait.Seconds; m_resumeAt = Engine.gameTime + s.m_seconds; }
				else if (y is WaitForFixedUpdate) m_wait = Wait.FixedUpdate;
				else if (y is WaitForEndOfFrame) m_wait = Wait.EndOfFrame;
				else m_wait = Wait.NextFrame;
				return;
			}
			Engine.CoroutineFinished(this);
		}

		internal bool Ready(Wait phase)
		{
			if (m_done) return false;
			switch (m_wait)
			{
				case Wait.FixedUpdate: return phase == Wait.FixedUpdate;
				case Wait.EndOfFrame: return phase == Wait.EndOfFrame;
				case Wait.Routine: return false;   // resumed when that routine ends
				default:
					if (phase != Wait.NextFrame || Engine.FrameCount <= m_waitFrame) return false;
					if (m_wait == Wait.Seconds) return Engine.gameTime >= m_resumeAt - 1e-6;
					if (m_wait == Wait.Waitable) return m_waitable.EngineIsDone;
					return true;
			}
		}
	}
}
