/*
 * Solos a DisplayObject. In Play mode it first sets timeScale to 0 and solos the target after
 * transitionDelay; outside Play mode it solos the target at once.
 */
using Pixelplacement;
using UnityEngine;
using DG;
using torrirex.common;

public class ChangeFrame : MonoBehaviour
{
    public DisplayObject target;

    public float transitionDelay = .25f;

    void Transition() {
        TransitionTo(target);
    }

    public void TransitionTo(DisplayObject target){
        this.target = target;
        if(Application.isPlaying){
            Time.timeScale = 0;
            this.DoAfterSecondsRealtime(transitionDelay, () => {
                // Restores timeScale to 1, not to whatever value it had before the transition.
                Time.timeScale = 1;
                target.Solo();
            });
        } else {
            target.Solo();
        }
    }
}
