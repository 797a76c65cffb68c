/*
 * Drives a torch's light and particles from its item's health and redraws them on the model's
 * Changed event, while the object holding authority burns health down by frame time.
 */
using UnityEngine;

public class TorchObject : MonoBehaviour {

    [SerializeField] 
    private ParticleSystem pSystem;
    [SerializeField]
    private Light m_Light;
    [SerializeField]
    private float maxEmissionRate;
    [SerializeField]
    private float minEmissionRate;
    [SerializeField]
    private float maxIntensity;

    [SerializeField]
    private bool m_Crystal = false;
    public bool Crystal
    {
        get { return m_Crystal; }
    }

    private IItemModelSimple m_SimpleModel;

    private IItemModelSimple SimpleModel
    {
        get
        {
            // The cast makes the test use Unity's object equality, so a destroyed component counts
            // as null and is looked up again.
            if ((Behaviour)m_SimpleModel != null)
            {
                return m_SimpleModel;
            }
            return m_SimpleModel = GetComponent<IItemModelSimple>();
        }
    }
    private void OnEnable()
    {
        SimpleModel.Changed += OnChanged;
    }

    private void OnDisable()
    {
        SimpleModel.Changed -= OnChanged;
    }

    private void OnChanged(Item obj)
    {
        UpdateVisual(obj);
    }

    private void UpdateVisual(Item item)
    {
        // This works out to maxIntensity times the square root of the health fraction: health 25
        // of 100 with maxIntensity 2 gives 25/(100/4)=1, so the intensity is 1.
        var modif = (float)item.health/(item.healthMax/(maxIntensity * maxIntensity));
        if (modif < 0)
        {
            modif = 0f;
        }
        else
        {
            modif = Mathf.Sqrt(modif);
        }
        m_Light.intensity = modif;

        var emission = pSystem.emission;
        // Emission scales linearly with health and never drops below minEmissionRate: health 25 of
        // 100 with a maximum of 40 gives 10.
        var calcModif = (float) item.health/item.healthMax * maxEmissionRate;
        if (calcModif <= minEmissionRate)
        {
            calcModif = minEmissionRate;
        }
        emission.rateOverTime = calcModif;
    }

    private void OnDestroy()
    {
        
    }

    private void Update()
    {
        if (SimpleModel.HasAuthority)
        {
            // Health falls by the frame's seconds and stops once it is no longer positive.
            if ((float) SimpleModel.Item.health > 0f)
            {
                SimpleModel.AuthDecreaseHealth(Time.deltaTime);
            }
        }
    }
}
