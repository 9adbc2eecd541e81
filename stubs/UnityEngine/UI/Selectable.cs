// Stand-in for UnityEngine.UI's controls (Selectable, Button, Toggle and its group, Slider, InputField,
// Dropdown): they keep their values and fire their events on a change, as Unity's do.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
  [Serializable]
  public struct ColorBlock { public Color disabledColor; }

  public class Selectable : UIBehaviour {
    public bool interactable = true;
    public Graphic targetGraphic;
    public ColorBlock colors = new ColorBlock { disabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5019608f) };
    /// <summary>
    /// Unity's getter only casts targetGraphic to Image. This one first fills an empty
    /// targetGraphic from the object's own Graphic.
    /// </summary>
    public Image image { get { if (targetGraphic == null) targetGraphic = GetComponent<Graphic>() ?? (gameObject.placeholder ? GetComponent<Image>() : null); return targetGraphic as Image; } }
  }

  public class Button : Selectable {
    [Serializable] public class ButtonClickedEvent : UnityEvent { }
    public ButtonClickedEvent onClick = new ButtonClickedEvent();
  }

  public class Toggle : Selectable {
    [Serializable] public class ToggleEvent : UnityEvent<bool> { }
    bool on;
    public ToggleEvent onValueChanged = new ToggleEvent();
    /// <summary>The group the scene puts it in (none unless the scene data sets it): one turned on turns the group's other open toggles off first.</summary>
    ToggleGroup group = null;
    public bool isOn {
      get { return on; }
      set {
        if (on == value) return;
        on = value;
        // Turning a grouped toggle off always goes through here, whereas Unity keeps it on when
        // its group does not allow every toggle to be off.
        if (on && group != null) foreach (var t in FindObjectsOfType<Toggle>()) if (t != this && t.group == group) t.isOn = false;
        onValueChanged.Invoke(on);
      }
    }
  }

  public class ToggleGroup : UIBehaviour { }

  public class Slider : Selectable {
    [Serializable] public class SliderEvent : UnityEvent<float> { }
    float current, min, max = 1f;
    public bool wholeNumbers;
    public SliderEvent onValueChanged = new SliderEvent();
    public float maxValue { get { return max; } set { max = value; Set(current); } }
    public float value { get { return current; } set { Set(value); } }
    void Set(float v) {
      v = Mathf.Clamp(v, min, max);
      if (wholeNumbers) v = Mathf.Round(v);
      if (current == v) return;
      current = v;
      onValueChanged.Invoke(v);
    }
  }

  public class InputField : Selectable {
    public enum ContentType { Standard = 0, Password = 7 }
    public delegate char OnValidateInput(string text, int charIndex, char addedChar);
    [Serializable] public class SubmitEvent : UnityEvent<string> { }
    [Serializable] public class OnChangeEvent : UnityEvent<string> { }
    string content = "";
    bool focused;
    public int characterLimit;
    public ContentType contentType;
    /// <summary>The Text that shows what was typed (asterisks for a password).</summary>
    public Text textComponent;
    public OnValidateInput onValidateInput;
    public SubmitEvent onEndEdit = new SubmitEvent();
    public OnChangeEvent onValueChanged = new OnChangeEvent();
    public bool isFocused { get { return focused; } }

    // Set as typing would: each character through onValidateInput (a '\0' answer drops it), then
    // cut at characterLimit; onValueChanged fires when the text changes.
    public string text {
      get { return content; }
      set {
        string v = value ?? "";
        if (onValidateInput != null) {
          var sb = new System.Text.StringBuilder();
          foreach (char c in v) { char r = onValidateInput(sb.ToString(), sb.Length, c); if (r != '\0') sb.Append(r); }
          v = sb.ToString();
        }
        if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
        if (v == content) return;
        content = v;
        if (textComponent != null) textComponent.text = contentType == ContentType.Password ? new string('*', v.Length) : v;
        onValueChanged.Invoke(v);
      }
    }
    public void Select() { focused = true; }
    /// <summary>
    /// Focus comes at once in this stub; Unity's InputField only takes focus on its next update
    /// after being activated or selected.
    /// </summary>
    public void ActivateInputField() { focused = true; }
  }

  public class Dropdown : Selectable {
    [Serializable]
    public class OptionData {
      public string text;
      public OptionData() { }
      public OptionData(string text) { this.text = text; }
    }
    [Serializable] public class DropdownEvent : UnityEvent<int> { }
    int current;
    public Text captionText;
    public List<OptionData> options = new List<OptionData>();
    public DropdownEvent onValueChanged = new DropdownEvent();
    public int value {
      get { return current; }
      set {
        int v = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));
        if (v == current) return;
        current = v;
        RefreshShownValue();
        onValueChanged.Invoke(v);
      }
    }
    public void ClearOptions() { options.Clear(); current = 0; RefreshShownValue(); }
    public void RefreshShownValue() {
      if (captionText != null) captionText.text = current < options.Count ? options[current].text : "";
    }
  }
}
