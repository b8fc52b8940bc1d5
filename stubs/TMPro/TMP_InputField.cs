// Stand-in for TextMesh Pro's TMP_InputField (TMPro): text with onValueChanged/onEndEdit/onSubmit/onSelect, focus by ActivateInputField.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	/// <summary>
	/// Nothing here reads keys, so text changes only by setting text; TextMesh Pro's field takes
	/// typed characters while focused.
	/// </summary>
	public class TMP_InputField : Selectable, ISubmitHandler
	{
		public class SubmitEvent : UnityEvent<string> { }
		public class OnChangeEvent : UnityEvent<string> { }
		public class SelectionEvent : UnityEvent<string> { }

		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] protected TMP_Text m_TextComponent;
		[SerializeField] int m_CharacterLimit;
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
		[SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
		[SerializeField] SelectionEvent m_OnDeselect = new SelectionEvent();
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		bool m_AllowInput;

		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public bool isFocused => m_AllowInput;

		public string text
		{
			get { return m_Text; }
			set { SetText(value, true); }
		}

		void SetText(string value, bool sendCallback)
		{
			string val = value ?? string.Empty;
			if (m_CharacterLimit > 0 && val.Length > m_CharacterLimit) val = val.Substring(0, m_CharacterLimit);
			if (m_Text == val) return;
			m_Text = val;
			if (m_TextComponent != null) m_TextComponent.text = m_Text;
			if (sendCallback) m_OnValueChanged.Invoke(m_Text);
		}

		// Focuses the field so that typed text goes to it.
		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable()) return;
			if (EventSystem.current != null && !EventSystem.current.alreadySelecting && EventSystem.current.currentSelectedGameObject != gameObject) EventSystem.current.SetSelectedGameObject(gameObject);
			// Focus is set at once here; TextMesh Pro defers it to its next update, so isFocused
			// turns true a frame later there.
			m_AllowInput = true;
		}

		// Ends editing: onEndEdit gets the text.
		public void DeactivateInputField(bool clearSelection = false)
		{
			if (!m_AllowInput) return;
			m_AllowInput = false;
			m_OnEndEdit.Invoke(m_Text);
			if (clearSelection && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject && !EventSystem.current.alreadySelecting)
			{
				EventSystem.current.SetSelectedGameObject(null);
			}
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			m_OnSelect.Invoke(m_Text);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			m_OnDeselect.Invoke(m_Text);
			base.OnDeselect(eventData);
		}

		// Enter: ends the edit and sends onSubmit; on an unfocused field it starts editing.
		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (!IsActive() || !IsInteractable()) return;
			if (!isFocused)
			{
				ActivateInputField();
				return;
			}
			DeactivateInputField();
			m_OnSubmit.Invoke(m_Text);
		}
	}
}
