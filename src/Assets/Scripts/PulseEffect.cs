/*
 * Grows a tinted mesh from scale 1 to 2.5 while its alpha falls from 1 to 0 over 0.5 s, then
 * destroys it. Activate chooses the colour by effect type and must run before Update, which uses
 * the material Activate sets.
 */
using UnityEngine;

public class PulseEffect : MonoBehaviour
{
    public enum PulseEffectType
    {
        UseAuto,
        EffectTarget,
        UseAct
    }

    public Color useAutoColor = new Color(1, 0.85f, 0.2f);
    public Color effectTargetColor = new Color(1, 0.3f, 0.3f);
    public Color useActColor = new Color(0.3f, 0.7f, 1);

    Material mat;
    Color color;
    float startTime;

    const float pulseTime = 0.5f;
    const float endScale = 2.5f;

    public void Activate(PulseEffectType type, Vector3 position)
    {
        transform.position = position;
        if (type == PulseEffectType.UseAuto)
        {
            color = useAutoColor;
        }
        else if (type == PulseEffectType.EffectTarget)
        {
            color = effectTargetColor;
        }
        else
        {
            color = useActColor;
        }
        // Renderer.material gives this object its own material instance, so tinting one pulse
        // leaves the others unchanged.
        mat = GetComponentInChildren<MeshRenderer>().material;
        mat.color = color;
        startTime = Time.time;
    }

    void Update()
    {
        float time = Time.time - startTime;
        // Both ramps are linear: at 0.25 s the scale is 1 + 1.5 × 0.5 = 1.75 and the alpha is 0.5.
        float scale = 1 + (endScale - 1) * time / pulseTime;
        transform.localScale = new Vector3(scale, scale, scale);
        mat.color = new Color(color.r, color.g, color.b, 1 - time / pulseTime);

        if (time > pulseTime)
        {
            Destroy(gameObject);
        }
    }
}
