/*
 * Owns the game's state machine and the data its states share. It registers one instance of each
 * game state and enters MainMenuState right away. It forwards ChangeState, IsCurrentState and
 * per-frame Update calls to the machine, passing itself as the context. A LoadGameEvent stores its
 * save data for a later GetPendingSaveData call and starts the loading icon and a screen fade. A
 * separate UI layer counter can be raised, lowered and reset by callers.
 */
using Ixmezo.Events;
using Ixmezo.States;
using UnityEngine.Assertions;

namespace Ixmezo.Managers
{
    public class GameStateManager
    {
        private readonly StateMachine<GameStateManager> _stateMachine;
        private SaveData                                _pendingSaveData;
        private EventManager.EventLifecycleManagerHelper _eventLifecycleManagerHelper;

        private          EventManager _eventManager;
        private          int          _uiLayerIndex;

        public GameStateManager(EventManager eventManager, AudioManager audioManager, SaveManager saveManager, InputManager inputManager)
        {
            _eventLifecycleManagerHelper = new EventManager.EventLifecycleManagerHelper(eventManager);
            _eventLifecycleManagerHelper.RegisterManagedEvent<LoadGameEvent>(OnLoadGameEvent);

            _stateMachine = new StateMachine<GameStateManager>(eventManager);
            _stateMachine.RegisterState(new DemoCompletedGameState());
            _stateMachine.RegisterState(new EnterGameState());
            _stateMachine.RegisterState(new ExitGameState(audioManager));
            _stateMachine.RegisterState(new IngameState());
            _stateMachine.RegisterState(new MainMenuState(audioManager, saveManager, inputManager));
            _stateMachine.RegisterState(new PausedGameState());
            _stateMachine.RegisterState(new VictoryGameState());

            // The main menu state is entered as soon as the manager is built, with this instance
            // as the context.
            _stateMachine.ChangeState<MainMenuState>(this);

            _eventManager = eventManager;
        }

        public SaveData GetPendingSaveData()
        {
            return _pendingSaveData;
        }
        
        private void OnLoadGameEvent(GameEvent gameEvent)
        {
            LoadGameEvent loadGameEvent = gameEvent as LoadGameEvent;
            // Only one load may be pending at a time: the assertion requires CleanPendingSaveData
            // to have cleared the previous save data first.
            Assert.IsNull(_pendingSaveData);
            // The handler is registered only for LoadGameEvent, so the as-cast yields the event
            // itself.
            _pendingSaveData = loadGameEvent._saveData;
            _eventManager.TriggerEvent(new LoadingIconDisplayEvent(doesDisplayScreen: true));
            // The screen fades from 0 to 1 while the loading icon shows, and the save data stays
            // pending until it is read and cleared.
            _eventManager.TriggerEvent(new FadeScreenEvent(0f, 1f));
        }

        public void ChangeState<TYPE_STATE>() where TYPE_STATE : State<GameStateManager>
        {
            _stateMachine.ChangeState<TYPE_STATE>(this);
        }

        public bool IsCurrentState<TYPE_STATE>()
        {
            return _stateMachine.IsCurrentState<TYPE_STATE>();
        }

        public void Update()
        {
            _stateMachine.Update(this);
        }
        
        public void CleanPendingSaveData()
        {
            _pendingSaveData = null;
        }
        
        public int GetUiLayerIndex()
        {
            return _uiLayerIndex;
        }
        
        /// <summary>
        /// The counter has no lower or upper bound, so decrease and increase calls must be kept in
        /// pairs; InitialiseUiLayerIndex resets it to 0.
        /// </summary>
        public void DecreaseUiLayerIndex()
        {
            _uiLayerIndex--;
        }
        
        public void IncreaseUiLayerIndex()
        {
            _uiLayerIndex++;
        }

        public void InitialiseUiLayerIndex()
        {
            _uiLayerIndex = 0;
        }
    }
}
