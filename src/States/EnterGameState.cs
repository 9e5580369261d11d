/*
 * Moves from the menu into play. After the scene transition delay it shows the loading icon and
 * starts loading the PlanetTest scene asynchronously. It then listens once for the scene-loaded
 * notification. Update and Exit do nothing.
 */
using DG.Tweening;
using Ixmezo.Events;
using Ixmezo.Managers;
using UnityEngine.SceneManagement;

namespace Ixmezo.States
{
    public class EnterGameState : State<GameStateManager>
    {
        private UnityEngine.Events.UnityAction<Scene, LoadSceneMode> _onSceneLoaded;

        public override void Enter(GameStateManager owner, EventManager eventManager)
        {
            DOTween.Sequence()
                .AppendInterval(Config.SCENE_TRANSITION_DURATION)
                .AppendCallback(() =>
                {
                    eventManager.TriggerEvent(new LoadingIconDisplayEvent(true));
                    SceneManager.LoadSceneAsync("PlanetTest");

                    // The handler is kept in a field because removing a lambda from sceneLoaded
                    // needs the very same delegate instance. A newly written lambda would not
                    // match.
                    _onSceneLoaded = (scene, loadSceneMode) => OnSceneLoaded(scene, loadSceneMode, owner, eventManager);
                    SceneManager.sceneLoaded += _onSceneLoaded;
                });
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode, GameStateManager owner, EventManager eventManager)
        {
            // Unsubscribing first makes this run only once, for the first scene that finishes
            // loading after the subscription.
            SceneManager.sceneLoaded -= _onSceneLoaded;
        }

        public override void Update(GameStateManager owner, EventManager eventManager)
        {
        }

        public override void Exit(GameStateManager owner, EventManager eventManager)
        {
        }
    }
}
