/*
 * Gives an Image a random spin on start, then each physics tick lowers its alpha by 0.01 and
 * destroys the object once alpha reaches zero, after roughly 100 ticks.
 */
using UnityEngine;
using UnityEngine.UI;
public class ChocolateVignette : MonoBehaviour
{
    Image Img;
    float Fade =1;
    // Start is called before the first frame update
    void Start()
    {

        transform.localRotation = Quaternion.Euler(Vector3.forward* UnityEngine.Random.Range(0f,360f));
        Img = GetComponent<Image>();
    }

    void FixedUpdate()
    {
        Img.color = new Color(1,1,1,Fade);
        Fade -= 0.01f;
        if (Fade <= 0)
        {
            Destroy(this.gameObject);
        }
    }
}
