/*
 * One-shot pop-in for a symbol. Over 0.2 s it fades in while shrinking from scale 1.7 toward 1.2,
 * then shows at full opacity and scale 1 until 1 s has passed, when it destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class TriggerSymbolAnimation : MonoBehaviour
{
    Image image;
    RectTransform rect;

    float startTime;

    const float entranceTime = 0.2f;
    const float stayTime = 0.8f;

    Material mat;
    
    void Start()
    {
        image = GetComponent<Image>();
        rect = GetComponent<RectTransform>();
        startTime = Time.time;
        // The material is copied so the alpha changes affect only this image.
        mat = new Material(image.material);
        image.material = mat;
        mat.color = new Color(1, 1, 1, 0);
        rect.localScale = new Vector3(1.7f, 1.7f, 1.7f);
    }

    void Update()
    {
        float time = Time.time - startTime;
        if(time < entranceTime)
        {
            mat.color = new Color(1, 1, 1, time / entranceTime);

            float scale = 1.7f - 0.5f * time / entranceTime;
            rect.localScale = new Vector3(scale, scale, scale);
        }
        else
        {
            mat.color = new Color(1, 1, 1);
            rect.localScale = new Vector3(1, 1, 1);
        }

        if(time > (entranceTime + stayTime))
        {
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        if (mat != null)
        {
            // The copied material is destroyed along with the object, since materials created in
            // code are not freed with the GameObject.
            Destroy(mat);
        }
    }
}
