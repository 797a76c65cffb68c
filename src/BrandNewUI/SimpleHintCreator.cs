/*
 * Lets the hint's target describe itself. The offset, text and anchor transform all come from the
 * ISimpleHintOwner component, and the hint is shown for every input device. The non-generic class
 * fixes the hint type to the plain UIHint. After base initialization, the creator subscribes to
 * the owner's HintChanged event and redraws the hint text whenever it fires.
 */
using UnityEngine;

namespace BrandNewUI {
    /// <summary>
    /// A class for creating and updating UIHints for a given <see cref="ISimpleHintOwner"/>. Listens to <see cref="ISimpleHintOwner"/> events.
    /// </summary>
    public class SimpleHintCreator : SimpleHintCreator<ISimpleHintOwner, UIHint> {
    }

    public class SimpleHintCreator<T, V> : UIHintCreator<T, V> where T : ISimpleHintOwner where V : UIHint{
        protected override ShowingType Type {
            get {
                return ShowingType.Both;
            }
        }

        protected override Vector3 HintOffset
        {
            get
            {
                return Target.HintOffset;
            }
        }

        protected override string HintText
        {
            get
            {
                // A null or empty owner text falls back to the generic use label.
                if (!string.IsNullOrEmpty(Target.HintText))
                {
                    return Target.HintText.T().ToUpper();
                }
				return "Options:Controls:Use".T().ToUpper();
            }
        }

        protected override Transform HintTransform
        {
            get
            {
                // Without an owner anchor, the hint follows this component's own transform.
                if(Target.HintTransform != null)
                {
                    return Target.HintTransform;
                }
                return base.HintTransform;
            }
        }

        protected override void OnInit() {
            base.OnInit();
            Target.HintChanged += OnHintChanged;
        }

        protected override void OnUninit()
        {
            base.OnUninit();
            Target.HintChanged -= OnHintChanged;
        }

        protected virtual void OnHintChanged()
        {
            // Passing null makes UpdateHintContent read HintText from the owner again.
            UpdateHintContent(null, true);
        }
    }
}
