// Stand-in for the Unity engine (plain): Animator and ParticleSystem keep the state asked for (nothing
// is animated or emitted).
namespace UnityEngine {
    public class Animator : Behaviour {
        // Not Unity API: the state last played and the trigger last set, for views and tests.
        public string CurrentState { get; private set; }
        public string LastTrigger { get; private set; }

        public void Play(string stateName) {
            CurrentState = stateName;
        }

        public void Play(string stateName, int layer, float normalizedTime) {
            CurrentState = stateName;
        }

        public void SetTrigger(string name) {
            LastTrigger = name;
        }
    }

    // Never emits: it is never alive.
    public sealed class ParticleSystem : Component {
        public void Stop() {
        }

        public bool IsAlive(bool withChildren) {
            return false;
        }
    }
}
