/*
 * Pulses the brightness of each direct child's hierarchy every frame along a triangle wave between
 * a configurable minimum and maximum, and sets it back to 1 when the component is disabled or
 * destroyed. SetRange and SetSpeed change the fields that UpdateChild reads.
 */
using UnityEngine;

public class Blinker2 : MonoBehaviour {
    private static System.Action<Transform> s_resetBrightness = nodeTransform => Util.ChangeBrightness(nodeTransform.gameObject, 1f);

    public const float RESOLUTION = 512;

    private float m_speed = 1.25f;
    private float m_minRange = 0.66f;
    private float m_maxRange = 1f;

    void Start() {}

    public void SetRange(float min, float max) {
        m_minRange = min;
        m_maxRange = max;
    }

    public void SetSpeed(float speed) {
        m_speed = speed;
    }

    void Update() {
        for (int i = 0; i < transform.childCount; i++) {
            Transform child = transform.GetChild(i);
            UpdateChild(child.gameObject);
        }
    }

    void UpdateChild(GameObject child) {
        // Gives a sawtooth in [0, 2) with a period of 1/m_speed seconds. For example, speed 1.25
        // at time 0.5 gives 320 % 512 = 320, which becomes 1.25.
        float amount = 2 * ((Time.time * RESOLUTION * m_speed) % RESOLUTION) / RESOLUTION;

        // Folds the upper half back down, so 1.25 becomes 0.75, making a triangle wave in [0, 1].
        if (amount > 1) {
            amount = 2 - amount;
        }

        amount = m_minRange + (m_maxRange - m_minRange) * amount;

        // A failing child is logged, and Update still goes on to the remaining children.
        try {
            Util.ApplyToHierarchy(child.transform,
                transform => { Util.ChangeBrightness(transform.gameObject, amount); });
        } catch (System.Exception e) {
            DBG.Log(e + " unhandled_exception\" brightness_error=" +
                    child.name, DBG.LogSeverity.ERROR);
        }
    }

    void OnDestroy() {
        ClearBrightness();
    }

    void OnDisable() {
        ClearBrightness();
    }

    /// <summary>
    /// Walks every direct child's hierarchy with the cached delegate that sets brightness to 1.
    /// </summary>
    void ClearBrightness() {
        for (int i = 0; i < transform.childCount; i++) {
            Transform child = transform.GetChild(i);
            Util.ApplyToHierarchy(child, s_resetBrightness);
        }
    }
}
