/*
 * Each frame writes GetTemperature's value into the child Text and adds "+" above zero, so 5 shows
 * as "+5".
 */
using UnityEngine;
using UnityEngine.UI;

public class Termometr : MonoBehaviour {

    Text text;



    void Start() {
        text = GetComponentInChildren<Text>();
    }

    void Update() {
        float x = GetTemperature();
        text.text = x.ToString();

        if(x > 0) {
            text.text = "+" + text.text;
        }
    }

    float GetTemperature() {
        return 0;
    }
}
