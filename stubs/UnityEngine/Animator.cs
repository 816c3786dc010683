// Stand-in for Animator and StateMachineBehaviour: parameters are stored, Play/CrossFade set the current state, whose clock runs with game time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string name;
		internal float time, clipLength;
		/// <summary>True for the state name, "Base.name" or "Base Layer.name".</summary>
		public bool IsName(string n) => name != null && (n == name || n == "Base." + name || n == "Base Layer." + name);
		public float normalizedTime => clipLength > 0 ? time / clipLength : 0f;
		public int shortNameHash => Animator.StringToHash(name ?? "");
		public int fullPathHash => Animator.StringToHash("Base Layer." + name);
	}

	public class RuntimeAnimatorController : Object { }

	public class Animator : Behaviour
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		Dictionary<string, List<StateMachineBehaviour>> stateBehaviours = new Dictionary<string, List<StateMachineBehaviour>>();
		string state;
		double clock, clockAt;
		float _speed = 1f;

		/// <summary>Seconds one play of a state lasts (stand-in setting).</summary>
		public float ClipLength = 1f;
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get => _speed; set { clock = Clock; clockAt = Engine.now; _speed = value; } }
		double Clock => clock + (Engine.now - clockAt) * _speed;

		internal override void OnCloned()
		{
			parameters = new Dictionary<string, object>(parameters);
			stateBehaviours = stateBehaviours.ToDictionary(kv => kv.Key, kv => kv.Value.Select(b => UnityEngine.Object.Instantiate(b)).ToList());
		}

		/// <summary>Deterministic hash of a name (FNV-1a).</summary>
		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (byte b in Encoding.UTF8.GetBytes(name)) h = (h ^ b) * 16777619;
			return (int)h;
		}

		#region Parameters
		T Get<T>(string name) => parameters.TryGetValue(name, out var v) && v is T t ? t : default;
		/// <summary>
		/// Any parameter name is stored here, including one never declared. Unity only accepts
		/// parameters defined in the controller and warns about unknown ones.
		/// </summary>
		public void SetBool(string name, bool value) => parameters[name] = value;
		public bool GetBool(string name) => Get<bool>(name);
		public void SetFloat(string name, float value) => parameters[name] = value;
		public float GetFloat(string name) => Get<float>(name);
		public void SetInteger(string name, int value) => parameters[name] = value;
		public int GetInteger(string name) => Get<int>(name);
		/// <summary>A bool parameter set true until ResetTrigger.</summary>
		public void SetTrigger(string name) => parameters[name] = true;
		public void ResetTrigger(string name) => parameters[name] = false;
		#endregion

		#region States
		/// <summary>Makes stateName current and restarts its clock: OnStateExit for the old state's behaviours, then OnStateEnter for the new one's.</summary>
		public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
		{
			// Play runs OnStateExit and OnStateEnter at once, inside the call. Unity applies Play
			// and runs these callbacks during its next animator update.
			if (state != null) foreach (var b in Behaviours(state)) b.OnStateExit(this, Info(), 0);
			state = Strip(stateName);
			clock = Math.Max(normalizedTime, 0f) * ClipLength;
			clockAt = Engine.now;
			foreach (var b in Behaviours(state)) b.OnStateEnter(this, Info(), 0);
		}
		/// <summary>
		/// No blending: transitionDuration is ignored and the state switches at once, where Unity
		/// blends over that duration.
		/// </summary>
		public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = 0f) => Play(stateName, layer, normalizedTime);
		static string Strip(string n) => n.StartsWith("Base Layer.") ? n.Substring(11) : n.StartsWith("Base.") ? n.Substring(5) : n;

		AnimatorStateInfo Info() => new AnimatorStateInfo { name = state, time = (float)Clock, clipLength = ClipLength };
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => Info();

		/// <summary>Attaches a behaviour to a state (what the animator controller asset does in Unity).</summary>
		public void AddStateBehaviour(string stateName, StateMachineBehaviour b)
		{
			string key = Strip(stateName);
			if (!stateBehaviours.TryGetValue(key, out var list)) stateBehaviours[key] = list = new List<StateMachineBehaviour>();
			list.Add(b);
		}
		List<StateMachineBehaviour> Behaviours(string s) => stateBehaviours.TryGetValue(s, out var l) ? l.ToList() : new List<StateMachineBehaviour>();
		public T GetBehaviour<T>() where T : StateMachineBehaviour => stateBehaviours.Values.SelectMany(l => l).OfType<T>().FirstOrDefault();
		#endregion
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		/// <summary>
		/// Nothing in this stub ever calls OnStateUpdate; Unity calls it on each animator update
		/// while the state is active.
		/// </summary>
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}
}
