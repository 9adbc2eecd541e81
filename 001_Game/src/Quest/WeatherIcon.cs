/*
 * Fills a weather label and icon with the given name and sprite, then activates the object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quest
{
    public class WeatherIcon:MonoBehaviour
    {
        [SerializeField] private Text weatherText;
        [SerializeField] private Image weatherImage;

        public void Setup(string weatherName, Sprite sprite)
        {
            this.weatherText.text = weatherName;
            this.weatherImage.sprite = sprite;
            this.gameObject.SetActive(true);
        }

    }
}
