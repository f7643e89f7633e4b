// Stand-in for TextMesh Pro (part of the Unity engine as the scripts see it): texts, input fields and dropdowns
// that hold their state and raise their events as TMP does; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        string value = "";
        public string text { get => value; set => this.value = value ?? ""; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        /// <summary>
        /// Only three of TMP's content types exist here, with the same numeric values as in TMP.
        /// </summary>
        public enum ContentType { Standard = 0, Password = 7, Pin = 8 }

        string value = "";
        public ContentType contentType;
        public bool readOnly;
        public int characterLimit, caretPosition, stringPosition;
        public UnityEvent<string> onValueChanged = new UnityEvent<string>(), onEndEdit = new UnityEvent<string>(),
            onSelect = new UnityEvent<string>(), onDeselect = new UnityEvent<string>();

        public string text
        {
            get => value;
            set
            {
                value = value ?? "";
                if (this.value == value) return;
                this.value = value;
                caretPosition = stringPosition = value.Length;
                onValueChanged.Invoke(value);
            }
        }

        public void ForceLabelUpdate() { }
        /// <summary>
        /// Selects the object at once, whether or not it is active or interactable, whereas TMP
        /// only schedules activation for its next update.
        /// </summary>
        public void ActivateInputField() => UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(gameObject);

        // What typing VALUE and leaving the field does (the host's `set` command).
        internal void Type(string typed)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(gameObject);
            onSelect.Invoke(text);
            if (!readOnly && interactable)
            {
                if (contentType == ContentType.Pin) typed = new string(typed.Where(char.IsDigit).ToArray());
                if (characterLimit > 0 && typed.Length > characterLimit) typed = typed.Substring(0, characterLimit);
                text = typed;
            }
            onEndEdit.Invoke(text);
            onDeselect.Invoke(text);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text { get; set; }
            public OptionData(string text) { this.text = text; }
        }

        public class OptionDataList
        {
            public List<OptionData> options { get; set; } = new List<OptionData>();
        }

        List<OptionData> list = new List<OptionData>();
        int index;
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        public List<OptionData> options { get => list; set { list = value; RefreshShownValue(); } }

        public int value
        {
            get => index;
            set
            {
                if (value == index || list.Count == 0) return;
                index = Mathf.Clamp(value, 0, list.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(index);
            }
        }

        public void SetValueWithoutNotify(int input) { if (list.Count > 0) index = Mathf.Clamp(input, 0, list.Count - 1); RefreshShownValue(); }

        public void AddOptions(List<string> options) { list.AddRange(options.Select(o => new OptionData(o))); RefreshShownValue(); }
        public void AddOptions(List<OptionData> options) { list.AddRange(options); RefreshShownValue(); }
        public void ClearOptions() { list.Clear(); index = 0; RefreshShownValue(); }
        /// <summary>
        /// Does nothing here, whereas TMP copies the selected option's text into the caption;
        /// Caption below gives that text instead.
        /// </summary>
        public void RefreshShownValue() { }

        internal string Caption => index < list.Count ? list[index].text : "";
    }
}
