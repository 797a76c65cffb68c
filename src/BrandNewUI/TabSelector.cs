/*
 * Tints a tab image white when active and back to its authored colour when inactive.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class TabSelector : MonoBehaviour
    {
        public TabType TabType { get; private set; }

        private Color _grayColor;
        private Color _whiteColor;

        private Image _image;

        private void Awake()
        {
            _image = GetComponent<Image>();
            // The image's colour in the editor becomes the inactive colour. Awake must run before
            // SetActive, or _image is still null.
            _grayColor = _image.color;
            _whiteColor = Color.white;
        }

        public void Init(TabType type)
        {
            TabType = type;
        }

        public void SetActive(bool active)
        {
            _image.color = active ? _whiteColor : _grayColor;
        }
    }
}
