/*
 * Builds in code a message box on the scene's Canvas that tells the user a bundle file is missing,
 * with a video-link button and an OK button. CreateStartupAlertMessage switches debug logging on
 * and borrows the canvas child ButtonPrefab for its sprite and as the template for both buttons.
 * It lays out every part as anchor fractions of its parent. The box is created 2000 units below
 * its place. The ResetOffsets component added at the end zeroes all child offsets after 0.1
 * seconds, and its ResetOffset moves the box up the same 2000 units when called.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace GarneNo.Helpers
{
    class MC_StartupAlert : MonoBehaviour
    {
        public MC_StartupAlert()
        {
        }

        public GameObject CreateStartupAlertMessage()
        {
            DebugLogger._instance.Init(true);
            // GameObject.Find needs an active object named Canvas in the scene that carries a
            // Canvas component.
            Canvas _canvas = GameObject.Find("Canvas").GetComponent<Canvas>();

            string _msg = "File 'MC_CreatorBundle' not found!  Make sure this file has been copied into the following folder:\n" +
                "Steam\\steamapps\\common\\Totally Accurate Battle Simulator\\\n" +
                "Still having trouble? You should find a how-to video on the GarneNo YouTube channel:";

            GameObject _buttonPrefab = _canvas.transform.Find("ButtonPrefab").gameObject;
            Sprite _spr = _buttonPrefab.GetComponent<Image>().sprite;

            // The anchors take the middle 30% of the canvas width and the band from 70% to 85% of
            // its height.
            GameObject _MESSAGEBOX = CreateRect("msgBox", _canvas.gameObject, 0.35f, 0.65f, 0.70f, 0.85f);
            _MESSAGEBOX.name = "MesssageBoxGameObject";
            Vector3 _pos = _MESSAGEBOX.transform.position;
            // The box starts 2000 units below its place; ResetOffsets.ResetOffset adds the same
            // amount back.
            _pos.y -= 2000f;
            _MESSAGEBOX.transform.position = _pos;
            SetImage(ref _MESSAGEBOX, Color.black, _spr);
            // A half-transparent black layer covering the whole box, drawn above the box's own
            // black sliced image.
            var _bg = CreateRect("bg", _MESSAGEBOX, 0f, 1f, 0f, 1f);
            SetImage(ref _bg, new Color(0f, 0f, 0f, 0.5f));
            var _container = CreateRect("container", _MESSAGEBOX, 0.05f, 0.95f, 0.05f, 0.95f);
            // The header takes the top 15% of the inset container and the message text the band
            // from 25% to 80%; the buttons get the bottom 20% of the middle 60% of the width.
            var _headerTxt = CreateRect("headerTxt", _container, 0f, 1f, 0.85f, 1f);
            var _msgTxt = CreateRect("msgTxt", _container, 0.05f, 0.95f, 0.25f, 0.8f);
            SetText(ref _headerTxt, new Color(1f, 1f, 0f, 1f), "GarneNo - UnitCreator", true, true);
            SetText(ref _msgTxt, new Color(0.73f, 0.73f, 0.73f, 1f), _msg);
            var _btnContainer = CreateRect("btnContainer", _container, 0.2f, 0.8f, 0f, 0.2f);
            CreateButtonYT(_btnContainer, _buttonPrefab, _MESSAGEBOX);
            CreateButtonOK(_btnContainer, _buttonPrefab, _MESSAGEBOX);

            _MESSAGEBOX.AddComponent<ResetOffsets>();
            return _MESSAGEBOX;
        }

        private GameObject CreateButtonOK(GameObject parent, GameObject buttonPrefab, GameObject MESSAGEBOX)
        {
            GameObject _newButton = Instantiate(buttonPrefab);
            _newButton.SetActive(true);
            _newButton.name = "OKButton";
            _newButton.transform.SetParent(parent.transform);
            _newButton.GetComponent<Image>().color = new Color(0.63f, 0.63f, 0.63f, 1f);
            SetRect(ref _newButton, 0.55f, 1f, 0f, 1f);
            // The prefab's first child carries its text, which is reused as the OK label.
            GameObject _holder = _newButton.transform.GetChild(0).gameObject;
            SetText(ref _holder, new Color(1f, 1f, 0f, 1f), "OK", true, true);
            // OK only hides the box; the box stays in the scene and shows again with
            // SetActive(true).
            _newButton.GetComponent<Button>().onClick.AddListener(delegate {
                MESSAGEBOX.SetActive(false);
            });
            return _newButton;
        }

        private GameObject CreateButtonYT(GameObject parent, GameObject buttonPrefab, GameObject MESSAGEBOX)
        {
            GameObject _newButton = Instantiate(buttonPrefab);
            _newButton.SetActive(true);
            _newButton.name = "YTButton";
            _newButton.transform.SetParent(parent.transform);
            // The clone's text child is removed so the button can be rebuilt with an icon and a
            // label of its own.
            Destroy(_newButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>());
            Destroy(_newButton.transform.GetChild(0).gameObject);

            _newButton.GetComponent<Image>().color = new Color(0.63f, 0.63f, 0.63f, 1f);
            SetRect(ref _newButton, 0f, 0.45f, 0f, 1f);

            GameObject _holder = CreateRect("holder", _newButton, 0.1f, 0.9f, 0.1f, 0.9f);
            GameObject _imgYT = CreateRect("imgYT", _holder, 0.8f, 1f, 0f, 1f);
            // If no sprite is found at this path, SetImage gets null and the image stays a plain
            // white fill.
            Sprite _ytSprite = Resources.Load<Sprite>("Assets/2 Units/Icons/browser_icon_YouTube");
            SetImage(ref _imgYT, new Color(1f, 1f, 1f, 1f), _ytSprite);

            GameObject _txtYT = CreateRect("txtYT", _holder, 0f, 0.75f, 0.05f, 0.95f);
            SetText(ref _txtYT, new Color(1f, 1f, 0f, 1f), "YOUTUBE", true, true);
            // Clicking opens the channel page through Application.OpenURL.
            _newButton.GetComponent<Button>().onClick.AddListener(delegate {
                Application.OpenURL("https://www.youtube.com/channel/UC_EXAMPLE_CHANNEL_ID");
            });
            return _newButton;
        }

        /// <summary>
        /// Adding the RectTransform in SetRect replaces the new object's plain Transform, so the
        /// anchor values take effect.
        /// </summary>
        private GameObject CreateRect(string name, GameObject parent, float xmin, float xmax, float ymin, float ymax)
        {
            GameObject holder = new GameObject();
            holder.name = name;
            holder.transform.SetParent(parent.transform);
            SetRect(ref holder, xmin, xmax, ymin, ymax);
            return holder;
        }

        private void SetRect(ref GameObject gameObject, float xmin, float xmax, float ymin, float ymax)
        {
            RectTransform _rect = gameObject.GetComponent<RectTransform>();
            if (_rect == null) _rect = gameObject.AddComponent<RectTransform>();
            _rect.anchorMin = new Vector2(xmin, ymin);
            _rect.anchorMax = new Vector2(xmax, ymax);

            // Zero size and offsets make the rect fill exactly its anchor region, so each call
            // gives a box at the stated fractions of its parent.
            _rect.sizeDelta = new Vector3(0f, 0f);
            _rect.hasChanged = true;
            _rect.offsetMin = Vector2.zero;
            _rect.offsetMax = Vector2.zero;
            _rect.localPosition = new Vector3(0f, 0f);
        }

        public class ResetOffsets : MonoBehaviour
        {
            public IEnumerator ResetAllChildOffsets()
            {
                // Waits 0.1 seconds so layout can run, then zeroes the offsets again on the box
                // and all of its children.
                yield return new WaitForSeconds(0.1f);

                foreach (RectTransform _rect in gameObject.GetComponentsInChildren<RectTransform>())
                {
                    if (_rect != null)
                    {
                        _rect.offsetMin = Vector2.zero;
                        _rect.offsetMax = Vector2.zero;
                    }

                }
            }

            public void ResetOffset(GameObject obj)
            {
                Vector3 _pos = gameObject.transform.position;
                _pos.y += 2000f;
                gameObject.transform.position = _pos;
            }

            void Start()
            {
                // Starts the delayed reset when the component runs its first frame.
                StartCoroutine(ResetAllChildOffsets());
            }
        }

        private void SetText(ref GameObject obj, Color col, string msg, bool bold = false, bool singleLine = false)
        {
            TextMeshProUGUI txt = obj.GetComponent<TextMeshProUGUI>();
            if (txt == null) txt = obj.AddComponent<TextMeshProUGUI>();
            txt.color = col;
            txt.text = msg;
            if (bold) txt.fontStyle = TMPro.FontStyles.Bold;
            txt.alignment = TextAlignmentOptions.Center;
            // maxVisibleLines of 1 keeps headers and button labels on one line; with auto sizing
            // down to size 1, the text shrinks to fit its rect.
            if (singleLine) txt.maxVisibleLines = 1;
            txt.fontSizeMin = 1;
            txt.enableAutoSizing = true;
            // Text ignores raycasts, so clicks reach the buttons beneath it.
            txt.raycastTarget = false;
            obj.GetComponent<RectTransform>().offsetMin = Vector2.zero;
            obj.GetComponent<RectTransform>().offsetMax = Vector2.zero;
        }

        private void SetImage(ref GameObject obj, Color col, Sprite sprite = null)
        {
            // Adds a new Image on each call; each object here gets only one.
            Image img = obj.AddComponent<Image>();
            img.color = col;
            if (sprite != null)
            {
                img.sprite = sprite;
                // Sliced with its aspect preserved when a sprite is given; without a sprite the
                // image is a flat color fill.
                img.preserveAspect = true;
                img.type = Image.Type.Sliced;
                img.fillCenter = true;
            }
            img.raycastTarget = false;
        }
    }
}
