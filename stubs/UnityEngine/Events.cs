// Stand-ins for UnityEngine.Events.UnityEvent and UnityAction.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        /// <summary>Calls the listeners in the order they were added.</summary>
        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToList()) listener();
        }
    }
}
