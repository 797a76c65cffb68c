/*
 * Keeps one ParticleSystem per StepForm, taken from children named after each enum value. Emit
 * fires a single particle 0.1 above the foot, turned 90 degrees on x and given the foot's yaw.
 * EmitWater instead clones the Water system 0.8 above the foot and activates the clone. The static
 * param is shared by all calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StepParticles : MonoBehaviour 
{
	static StepParticles instance;
	static ParticleSystem.EmitParams param;

	Dictionary<StepForm, ParticleSystem> steps;

	void Awake()
	{
		steps = new Dictionary<StepForm, ParticleSystem>();
        foreach (StepForm step in Enum.GetValues(typeof(StepForm)))
        {
            steps.Add(step, transform.Find(step.ToString()).GetComponent<ParticleSystem>());
        }

        instance = this;
	}

	public static void Emit(StepForm form, Vector3 position, float rotation)
	{
		if(instance == null)
			return;

		// The small upward offset keeps the print from sitting exactly at the foot position.
		param.position = position + Vector3.up * 0.1f;
		param.rotation3D = new Vector3(90, rotation);

		instance.steps[form].Emit(param, 1);	
	}

	public static void EmitWater(Vector3 position, float rotation)
	{
		if(instance == null)
			return;

		param.position = position + Vector3.up * 0.8f;
		param.rotation3D = new Vector3(90, rotation);
		// Every call creates a new GameObject copy, placed with the source system's own rotation.
		GameObject.Instantiate(instance.steps[StepForm.Water], param.position, instance.steps[StepForm.Water].transform.rotation).gameObject.SetActive(true);
	}
}
