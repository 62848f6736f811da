// Stand-in for UnityEngine.InputSystem.InputActionMap (Unity Input System package): a named set of actions, enabled together.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public sealed class InputActionMap : IInputActionCollection2
    {
        internal string m_Name;
        internal Guid m_Id;
        internal InputActionAsset m_Asset;
        internal readonly List<InputAction> m_Actions = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            m_Name = name;
            m_Id = Guid.NewGuid();
        }

        public string name => m_Name;
        public Guid id => m_Id;
        public InputActionAsset asset => m_Asset;
        /// <summary>
        /// Each read copies the actions into a new array. Unity's property wraps the map's stored
        /// action array without copying it.
        /// </summary>
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(m_Actions.ToArray());

        /// <summary>As in Unity: true while any action of the map is enabled.</summary>
        public bool enabled
        {
            get
            {
                foreach (InputAction action in m_Actions)
                {
                    if (action.enabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void Enable()
        {
            foreach (InputAction action in m_Actions.ToArray())
            {
                action.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputAction action in m_Actions.ToArray())
            {
                action.Disable();
            }
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null)
            {
                throw new ArgumentNullException(nameof(actionNameOrId));
            }
            string name = actionNameOrId;
            int slash = name.IndexOf('/');
            if (slash >= 0)
            {
                if (!string.Equals(name.Substring(0, slash), m_Name, StringComparison.OrdinalIgnoreCase))
                {
                    name = null;
                }
                else
                {
                    name = name.Substring(slash + 1);
                }
            }
            if (name != null)
            {
                string id = name.Trim('{', '}');
                foreach (InputAction action in m_Actions)
                {
                    if (string.Equals(action.name, name, StringComparison.OrdinalIgnoreCase) || action.id.ToString() == id)
                    {
                        return action;
                    }
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException($"No action '{actionNameOrId}' in map '{m_Name}'", nameof(actionNameOrId));
            }
            return null;
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            return m_Actions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return m_Asset != null ? m_Asset.name + ":" + m_Name : m_Name;
        }

        internal InputAction AddActionInternal(string actionName, InputActionType type, string expectedControlType, Guid id)
        {
            InputAction action = new InputAction(actionName, type, null, null, null, expectedControlType);
            if (id != Guid.Empty)
            {
                action.m_Id = id;
            }
            action.m_ActionMap = this;
            m_Actions.Add(action);
            return action;
        }
    }
}
