/*
 * An interactable whose breaking powers down the roulette cannon (the toggle takes effect only on
 * the master) and stops its particle effects.
 */
using UnityEngine;

public class RouletteCannonCharger : Interactable {
    [SerializeField] private RouletteCannon rouletteCannon;
    [SerializeField] private ParticleSystem[] particles;

    public override void BreakInteractable() {
        base.BreakInteractable();
        rouletteCannon.ToggleRouletteCannon(false);
        if (particles != null && particles.Length > 0) {
            for (int i = 0; i < particles.Length; i++) {
                particles[i].Stop();
            }
        }
    }
}
