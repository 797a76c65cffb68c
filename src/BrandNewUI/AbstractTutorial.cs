/*
 * Base for tutorial components that stay dormant until the step whose key equals StepID starts.
 * When it starts they enable themselves, subscribe to completion and call Begin; when that step
 * completes they call Finish and remove themselves. A finished tutorial destroys the component at
 * init, and an inactive one leaves it disabled but still listening for step starts.
 */
using UnityEngine;

namespace BrandNewUI
{
    public abstract class AbstractTutorial : PlayerUIBehaviour
    {
        protected abstract string StepID { get; }

        protected virtual void Begin() { }
        protected virtual void Finish() { }

        protected override void OnInit()
        {
            if (Player.Tutorial.Finished)
            {
                // Returning here skips the subscription, so a destroyed component never hooks the
                // tutorial events.
                Destroy(this);
                return;
            }
            
            if (!Player.Tutorial.IsActive)
                enabled = false;

            Player.Tutorial.OnStepStarted += OnTutorialStepStarted;
        }

        protected override void OnUninit()
        {
            enabled = false;
            Player.Tutorial.OnStepStarted -= OnTutorialStepStarted;
            Player.Tutorial.OnStepCompleted -= OnTutorialStepCompleted;
        }

        void OnTutorialStepStarted(TutorialHintSystem.Step step, float _delay)
        {
            if(step.Key == StepID)
            {
                enabled = true;
                Player.Tutorial.OnStepCompleted += OnTutorialStepCompleted;
                Begin();
            }
        }

        void OnTutorialStepCompleted(TutorialHintSystem.Step step)
        {
            if(step.Key == StepID)
            {
                Finish();
                Player.Tutorial.OnStepCompleted -= OnTutorialStepCompleted;
                Destroy(this);
            }
        }
    }
}
