// The wrapper class Unity's Input System generates from the game's input actions asset
// (GameInputs.inputactions): the asset is rebuilt from its JSON, and each action of the
// "Player" map is exposed as a property of PlayerActions.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;

public partial class @GameInputs : IInputActionCollection2
{
    /// <summary>
    /// The one InputActionAsset this wrapper owns. The map and action fields below only point into
    /// it, so enabling, enumerating and looking up actions all go through this object. It has a
    /// getter only and is set once in the constructor, so each wrapper instance has its own asset,
    /// and the actions of one instance enable and disable independently of any other instance.
    /// </summary>
    public InputActionAsset asset { get; }

    /// <summary>
    /// Parses the embedded JSON into the asset, then resolves the Player map and each of its
    /// actions by name. Every lookup passes throwIfNotFound: true. If a name in the JSON and a name
    /// in a FindAction call stop matching, constructing the wrapper throws at once instead of
    /// leaving a null field that would fail later, at first use.
    /// </summary>
    public @GameInputs()
    {
        // The text is parsed on every construction, so each instance pays the parse cost and gets
        // new action objects. It defines one map, Player, with ten Button actions, and each action
        // has exactly one keyboard binding tied to it by the binding's "action" name. The
        // controlSchemes list is empty and every binding's "groups" field is empty, so no binding
        // is limited to a device group. To change a key, edit the "path" of the matching binding;
        // the "action" value must match an action name exactly.
        asset = InputActionAsset.FromJson(@"{
    ""name"": ""GameInputs"",
    ""maps"": [
        {
            ""name"": ""Player"",
            ""id"": ""6ec7e8d9-4464-41fd-8b94-f31252af0006"",
            ""actions"": [
                {
                    ""name"": ""MoveCameraForward"",
                    ""type"": ""Button"",
                    ""id"": ""f01d9aeb-201e-4416-b903-804d14562d76"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """"
                },
                {
                    ""name"": ""MoveCameraBackward"",
                    ""type"": ""Button"",
                    ""id"": ""97354fa1-1c81-42a3-a800-7ece8dbd28cb"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """"
                },
                {
                    ""name"": ""MoveCameraLeft"",
                    ""type"": ""Button"",
                    ""id"": ""db7bdf75-5753-49c2-805b-370868bb3401"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """"
                },
                {
                    ""name"": ""MoveCameraRight"",
                    ""type"": ""Button"",
                    ""id"": ""77f580ce-dff5-4b76-9b1f-175724814939"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """"
                },
                {
                    ""name"": ""BuildCityCenter"",
                    ""type"": ""Button"",
                    ""id"": ""762a374e-6007-4256-b824-5feee0d1ed6c"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """"
                },
                {
                    ""name"": ""BuildShelter"",
                    ""type"": ""Button"",
                    ""id"": ""bdda2c17-c9f0-4434-b3b8-f0f42f64c483"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """"
                },
                {
                    ""name"": ""BuildWarehouse"",
                    ""type"": ""Button"",
                    ""id"": ""4f5a1a52-c923-4648-9cea-738773472ede"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """"
                },
                {
                    ""name"": ""RotateBuildingClockwise"",
                    ""type"": ""Button"",
                    ""id"": ""90295b49-4678-4f17-8dc9-94bf36ee7498"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """"
                },
                {
                    ""name"": ""RotateBuildingCounterClockwise"",
                    ""type"": ""Button"",
                    ""id"": ""8383aace-db30-4701-bf0a-ca1d66b4abb8"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """"
                },
                {
                    ""name"": ""PauseSpeed"",
                    ""type"": ""Button"",
                    ""id"": ""7bc63948-e1cd-4fe9-997a-72481e708e3b"",
                    ""expectedControlType"": ""Button"",
                    ""processors"": """",
                    ""interactions"": """"
                }
            ],
            ""bindings"": [
                {
                    ""name"": """",
                    ""id"": ""2dcc4e73-bef5-4216-939d-3ed6df7a036d"",
                    ""path"": ""<Keyboard>/w"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""MoveCameraForward"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""a8ed9a0b-990a-48b7-ad2d-d20a8c72bd2a"",
                    ""path"": ""<Keyboard>/s"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""MoveCameraBackward"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""f3223552-f0b4-4eed-a6f6-827009989b18"",
                    ""path"": ""<Keyboard>/a"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""MoveCameraLeft"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""7c3f7770-e8ec-472a-a3c9-b2487de031c4"",
                    ""path"": ""<Keyboard>/d"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""MoveCameraRight"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""a08bfbde-0d51-4d14-b76e-de6fdbe0c60c"",
                    ""path"": ""<Keyboard>/c"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""BuildCityCenter"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""c7708359-a6ab-44fc-9955-a5fec1eca310"",
                    ""path"": ""<Keyboard>/h"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""BuildShelter"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""7a7aa8b0-a044-489d-bcee-552350742481"",
                    ""path"": ""<Keyboard>/j"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""BuildWarehouse"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""56acd881-4678-4612-847e-3a69aead2604"",
                    ""path"": ""<Keyboard>/e"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""RotateBuildingClockwise"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""4826cf58-a713-448a-a5c0-711644f31255"",
                    ""path"": ""<Keyboard>/q"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""RotateBuildingCounterClockwise"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                },
                {
                    ""name"": """",
                    ""id"": ""ec6387d0-759f-4597-9194-b00e21f14a2c"",
                    ""path"": ""<Keyboard>/space"",
                    ""interactions"": """",
                    ""processors"": """",
                    ""groups"": """",
                    ""action"": ""PauseSpeed"",
                    ""isComposite"": false,
                    ""isPartOfComposite"": false
                }
            ]
        }
    ],
    ""controlSchemes"": []
}");
        // Player
        m_Player = asset.FindActionMap("Player", throwIfNotFound: true);
        // These lookups search m_Player, so they must come after the map is found above. Each name
        // is resolved only within the Player map, and each must match an action "name" in the JSON
        // character for character, or the constructor throws.
        m_Player_MoveCameraForward = m_Player.FindAction("MoveCameraForward", throwIfNotFound: true);
        m_Player_MoveCameraBackward = m_Player.FindAction("MoveCameraBackward", throwIfNotFound: true);
        m_Player_MoveCameraLeft = m_Player.FindAction("MoveCameraLeft", throwIfNotFound: true);
        m_Player_MoveCameraRight = m_Player.FindAction("MoveCameraRight", throwIfNotFound: true);
        m_Player_BuildCityCenter = m_Player.FindAction("BuildCityCenter", throwIfNotFound: true);
        m_Player_BuildShelter = m_Player.FindAction("BuildShelter", throwIfNotFound: true);
        m_Player_BuildWarehouse = m_Player.FindAction("BuildWarehouse", throwIfNotFound: true);
        m_Player_RotateBuildingClockwise = m_Player.FindAction("RotateBuildingClockwise", throwIfNotFound: true);
        m_Player_RotateBuildingCounterClockwise = m_Player.FindAction("RotateBuildingCounterClockwise", throwIfNotFound: true);
        // The last of the ten lookups. Adding an action to the JSON also needs a field, a lookup
        // here and a property on PlayerActions; otherwise the action exists in the asset but is
        // reachable only through FindAction or enumeration.
        m_Player_PauseSpeed = m_Player.FindAction("PauseSpeed", throwIfNotFound: true);
    }

    /// <summary>
    /// Walks the actions of every map in the asset, which here means the ten Player actions. It
    /// hands out the asset's own action objects, so anything done to an enumerated action also
    /// affects the fields and properties of this wrapper.
    /// </summary>
    public IEnumerator<InputAction> GetEnumerator()
    {
        return asset.GetEnumerator();
    }

    /// <summary>
    /// The non-generic enumerator forwards to the generic one, so foreach over IEnumerable and over
    /// IEnumerable&lt;InputAction&gt; yield the same actions in the same order.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Enables every map in the asset at once. Input System actions start out disabled, so handlers
    /// attached through the PlayerActions properties receive no callbacks until this has been
    /// called.
    /// </summary>
    public void Enable()
    {
        asset.Enable();
    }

    /// <summary>
    /// Searches the whole asset by action name or id. With the default throwIfNotFound of false, an
    /// unknown name returns null, so callers must check the result. A name may also be written as
    /// "Player/PauseSpeed" to pick the map explicitly.
    /// </summary>
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
        return asset.FindAction(actionNameOrId, throwIfNotFound);
    }

    // Player
    private readonly InputActionMap m_Player;
    /// <summary>
    /// The action fields are readonly and assigned only in the constructor. They hold the same
    /// InputAction objects that live inside asset, so asset.Enable also enables them, and a binding
    /// changed on the asset shows through them.
    /// </summary>
    private readonly InputAction m_Player_MoveCameraForward;
    private readonly InputAction m_Player_MoveCameraBackward;
    private readonly InputAction m_Player_MoveCameraLeft;
    private readonly InputAction m_Player_MoveCameraRight;
    private readonly InputAction m_Player_BuildCityCenter;
    private readonly InputAction m_Player_BuildShelter;
    private readonly InputAction m_Player_BuildWarehouse;
    private readonly InputAction m_Player_RotateBuildingClockwise;
    private readonly InputAction m_Player_RotateBuildingCounterClockwise;
    private readonly InputAction m_Player_PauseSpeed;
    /// <summary>
    /// A small view over the Player actions. It stores nothing but the wrapper reference and reads
    /// the wrapper's fields on each property access, so every PlayerActions value made from the
    /// same wrapper exposes the same actions.
    /// </summary>
    public struct PlayerActions
    {
        private @GameInputs m_Wrapper;
        /// <summary>
        /// Only stores the wrapper. A default(PlayerActions) has a null wrapper, and reading any of
        /// its properties throws a NullReferenceException.
        /// </summary>
        public PlayerActions(@GameInputs wrapper) { m_Wrapper = wrapper; }
        /// <summary>
        /// Each property returns the wrapper's own action, not a copy. Subscribing to an event such
        /// as performed through one PlayerActions value therefore affects every other value and the
        /// wrapper itself.
        /// </summary>
        public InputAction @MoveCameraForward => m_Wrapper.m_Player_MoveCameraForward;
        public InputAction @MoveCameraBackward => m_Wrapper.m_Player_MoveCameraBackward;
        public InputAction @MoveCameraLeft => m_Wrapper.m_Player_MoveCameraLeft;
        public InputAction @MoveCameraRight => m_Wrapper.m_Player_MoveCameraRight;
        public InputAction @BuildCityCenter => m_Wrapper.m_Player_BuildCityCenter;
        public InputAction @BuildShelter => m_Wrapper.m_Player_BuildShelter;
        public InputAction @BuildWarehouse => m_Wrapper.m_Player_BuildWarehouse;
        public InputAction @RotateBuildingClockwise => m_Wrapper.m_Player_RotateBuildingClockwise;
        public InputAction @RotateBuildingCounterClockwise => m_Wrapper.m_Player_RotateBuildingCounterClockwise;
        /// <summary>
        /// PauseSpeed is bound to the space key in the JSON above. Like the other properties, it
        /// simply forwards the field read, so it is the same action that FindAction("PauseSpeed")
        /// returns.
        /// </summary>
        public InputAction @PauseSpeed => m_Wrapper.m_Player_PauseSpeed;
    }
    /// <summary>
    /// A new PlayerActions value is made on every access. Because it is a struct holding one
    /// reference, this costs no heap allocation, and storing the result in a local is equivalent to
    /// reading the property again.
    /// </summary>
    public PlayerActions @Player => new PlayerActions(this);
}
