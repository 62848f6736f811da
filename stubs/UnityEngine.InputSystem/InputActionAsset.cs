// Stand-in for UnityEngine.InputSystem.InputActionAsset (Unity Input System package): builds maps, actions and bindings from the JSON that generated code embeds.
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject, IInputActionCollection2
    {
        internal readonly List<InputActionMap> m_ActionMaps = new List<InputActionMap>();

        public bool enabled
        {
            get
            {
                foreach (InputActionMap map in m_ActionMaps)
                {
                    if (map.enabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>Reads Unity's .inputactions JSON: maps with their actions (name, type, id, expectedControlType) and bindings.</summary>
        public static InputActionAsset FromJson(string json)
        {
            if (json == null)
            {
                throw new ArgumentNullException(nameof(json));
            }
            InputActionAsset asset = CreateInstance<InputActionAsset>();
            JObject root = JObject.Parse(json);
            asset.name = (string)root["name"] ?? string.Empty;

            // Only the name and the maps are read from the JSON. The controlSchemes array, which
            // Unity's FromJson also loads, is ignored in this stub, and so are binding groups
            // beyond their text.
            JArray maps = root["maps"] as JArray;
            if (maps != null)
            {
                foreach (JToken mapToken in maps)
                {
                    InputActionMap map = new InputActionMap((string)mapToken["name"]);
                    Guid mapId;
                    if (Guid.TryParse((string)mapToken["id"], out mapId))
                    {
                        map.m_Id = mapId;
                    }
                    map.m_Asset = asset;
                    asset.m_ActionMaps.Add(map);

                    JArray actions = mapToken["actions"] as JArray;
                    if (actions != null)
                    {
                        foreach (JToken actionToken in actions)
                        {
                            InputActionType type = InputActionType.Value;
                            string typeName = (string)actionToken["type"];
                            if (!string.IsNullOrEmpty(typeName))
                            {
                                Enum.TryParse(typeName, true, out type);
                            }
                            Guid actionId;
                            Guid.TryParse((string)actionToken["id"], out actionId);
                            map.AddActionInternal((string)actionToken["name"], type, (string)actionToken["expectedControlType"], actionId);
                        }
                    }

                    JArray bindings = mapToken["bindings"] as JArray;
                    if (bindings != null)
                    {
                        foreach (JToken bindingToken in bindings)
                        {
                            InputBinding binding = new InputBinding
                            {
                                name = (string)bindingToken["name"],
                                path = (string)bindingToken["path"],
                                interactions = (string)bindingToken["interactions"],
                                processors = (string)bindingToken["processors"],
                                groups = (string)bindingToken["groups"],
                                action = (string)bindingToken["action"],
                                isComposite = bindingToken["isComposite"] != null && (bool)bindingToken["isComposite"],
                                isPartOfComposite = bindingToken["isPartOfComposite"] != null && (bool)bindingToken["isPartOfComposite"]
                            };
                            Guid bindingId;
                            if (Guid.TryParse((string)bindingToken["id"], out bindingId))
                            {
                                binding.id = bindingId;
                            }
                            // Each binding is attached only to the action whose name matches its
                            // action field in the same map, looked up through map.FindAction. A
                            // binding with an empty or unknown action is attached to no action.
                            InputAction target = string.IsNullOrEmpty(binding.action) ? null : map.FindAction(binding.action);
                            if (target != null)
                            {
                                target.m_Bindings.Add(binding);
                            }
                        }
                    }
                }
            }
            return asset;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            if (nameOrId == null)
            {
                throw new ArgumentNullException(nameof(nameOrId));
            }
            string id = nameOrId.Trim('{', '}');
            foreach (InputActionMap map in m_ActionMaps)
            {
                if (string.Equals(map.name, nameOrId, StringComparison.OrdinalIgnoreCase) || map.id.ToString() == id)
                {
                    return map;
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'", nameof(nameOrId));
            }
            return null;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null)
            {
                throw new ArgumentNullException(nameof(actionNameOrId));
            }
            int slash = actionNameOrId.IndexOf('/');
            if (slash >= 0)
            {
                InputActionMap map = FindActionMap(actionNameOrId.Substring(0, slash));
                InputAction inMap = map?.FindAction(actionNameOrId.Substring(slash + 1));
                if (inMap != null)
                {
                    return inMap;
                }
            }
            else
            {
                foreach (InputActionMap map in m_ActionMaps)
                {
                    InputAction action = map.FindAction(actionNameOrId);
                    if (action != null)
                    {
                        return action;
                    }
                }
            }
            if (throwIfNotFound)
            {
                throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'", nameof(actionNameOrId));
            }
            return null;
        }

        public void Enable()
        {
            foreach (InputActionMap map in m_ActionMaps)
            {
                map.Enable();
            }
        }

        public void Disable()
        {
            foreach (InputActionMap map in m_ActionMaps)
            {
                map.Disable();
            }
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            foreach (InputActionMap map in m_ActionMaps)
            {
                foreach (InputAction action in map.m_Actions)
                {
                    yield return action;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public interface IInputActionCollection : IEnumerable<InputAction>
    {
        void Enable();
        void Disable();
    }

    public interface IInputActionCollection2 : IInputActionCollection
    {
        InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false);
    }
}
