/*
 * Animates an arrow control's hover feedback. When the pointer enters, a flash-coloured hover
 * image fades in, the arrow text darkens and a hover sound plays through InitUI; when it leaves,
 * both fade back. Initialize must run first, because until then _selectable is null and every
 * pointer handler returns early. StartFade keeps at most one fade coroutine alive by stopping the
 * previous one. SetEnabledState and SetDisabledState cancel that fade and snap both graphics to
 * their resting colours.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace WELLEBEX.Core
{
    public class ArrowButtonHoverEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        /// <summary>
        /// Only the alpha of this colour is ever animated; the hover image always keeps these RGB
        /// values.
        /// </summary>
        public static readonly Color FlashColor = new Color(0.6f, 0.6f, 0.6f, 1.0f);
        public static readonly Color TextActiveColor = new Color(0.8f, 0.8f, 0.8f, 1.0f);
        public static readonly Color TextHoverColor = new Color(0.1f, 0.1f, 0.1f, 1.0f);
        public static readonly Color TextDisabledColor = new Color(0.14f, 0.14f, 0.14f, 1.0f);

        private Selectable _selectable;
        private Image _hoverImage;
        private TextMeshProUGUI _arrowText;
        /// <summary>
        /// Handle to the running fade, stopped before a new fade or a state snap so two coroutines
        /// never write the colours in the same frame.
        /// </summary>
        private Coroutine _fadeCoroutine;

        public void Initialize(Image hoverImage, TextMeshProUGUI arrowText)
        {
            // The Selectable is taken from this GameObject; if there is none, pointer enter and
            // exit do nothing and no click sound plays.
            _selectable = GetComponent<Selectable>();
            _hoverImage = hoverImage;
            _arrowText = arrowText;

            // The image starts fully transparent, so nothing shows until the pointer enters.
            if (_hoverImage != null)
            {
                Color c = FlashColor;
                c.a = 0f;
                _hoverImage.color = c;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Non-interactable or uninitialized controls get neither sound nor fade.
            if (_selectable == null || !_selectable.interactable) return;
            // Any exception from the sound call is swallowed, so the fade below still starts.
            try
            {
                InitUI.Instance?.PlayHoverSFX();
            }
            catch
            {
            }

            StartFade(1f, TextHoverColor);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_selectable == null || !_selectable.interactable) return;
            StartFade(0f, TextActiveColor);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Only left-button presses play the click sound; pressing changes no colours.
            if (_selectable != null && _selectable.interactable && eventData.button == PointerEventData.InputButton.Left)
            {
                try
                {
                    InitUI.Instance?.PlayClickSFX();
                }
                catch
                {
                }
            }
        }

        public void SetDisabledState()
        {
            // Stopping first keeps a running fade from overwriting the snapped colours on its next
            // frame.
            if (_fadeCoroutine != null) StopCoroutine(_fadeCoroutine);
            if (_hoverImage != null)
            {
                Color c = FlashColor;
                c.a = 0f;
                _hoverImage.color = c;
            }
            if (_arrowText != null)
            {
                _arrowText.color = TextDisabledColor;
            }
        }

        public void SetEnabledState()
        {
            // Same order as the disabled snap: stop the fade, then write the resting colours.
            if (_fadeCoroutine != null) StopCoroutine(_fadeCoroutine);
            if (_hoverImage != null)
            {
                Color c = FlashColor;
                c.a = 0f;
                _hoverImage.color = c;
            }
            if (_arrowText != null)
            {
                _arrowText.color = TextActiveColor;
            }
        }

        private void StartFade(float targetAlpha, Color targetTextColor)
        {
            // Unity cannot start a coroutine on an inactive object, so the fade is skipped and the
            // colours stay as they are.
            if (!gameObject.activeInHierarchy) return;
            if (_fadeCoroutine != null) StopCoroutine(_fadeCoroutine);
            _fadeCoroutine = StartCoroutine(FadeRoutine(targetAlpha, targetTextColor));
        }

        private IEnumerator FadeRoutine(float targetAlpha, Color targetTextColor)
        {
            // Unscaled delta time keeps the 0.08 s fade running even while Time.timeScale is zero.
            float duration = 0.08f;
            float elapsed = 0f;
            // The fade starts from the current values, so an interrupted fade continues smoothly:
            // exiting at alpha 0.5 fades 0.5 to 0 over the full 0.08 s.
            float startAlpha = _hoverImage != null ? _hoverImage.color.a : 0f;
            Color startTextColor = _arrowText != null ? _arrowText.color : targetTextColor;

            while (elapsed < duration)
            {
                elapsed += Time.unscaledDeltaTime;
                // The clamp caps overshoot on the last frame, e.g. elapsed 0.1 / 0.08 gives t = 1.
                float t = Mathf.Clamp01(elapsed / duration);

                if (_hoverImage != null)
                {
                    Color c = FlashColor;
                    c.a = Mathf.Lerp(startAlpha, targetAlpha, t);
                    _hoverImage.color = c;
                }
                if (_arrowText != null)
                {
                    _arrowText.color = Color.Lerp(startTextColor, targetTextColor, t);
                }
                yield return null;
            }

            // Writes the exact target colours once the loop has ended.
            if (_hoverImage != null)
            {
                Color c = FlashColor;
                c.a = targetAlpha;
                _hoverImage.color = c;
            }
            if (_arrowText != null)
            {
                _arrowText.color = targetTextColor;
            }
        }
    }
}
