// Stand-in for Unity's legacy InputField (UnityEngine.UI): text with onValueChanged/onEndEdit, focus by ActivateInputField.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable, ISubmitHandler
	{
		public class SubmitEvent : UnityEvent<string> { }
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] int m_CharacterLimit;
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		bool m_AllowInput;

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
			if (sendCallback) m_OnValueChanged.Invoke(m_Text);
		}

		// Focuses the field so that typed text goes to it.
		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable()) return;
			if (EventSystem.current != null && !EventSystem.current.alreadySelecting && EventSystem.current.currentSelectedGameObject != gameObject) EventSystem.current.SetSelectedGameObject(gameObject);
			// Focus takes effect at once here, unlike Unity, which only marks the field for
			// activation on its next LateUpdate, so isFocused stays false until then.
			m_AllowInput = true;
		}

		public void DeactivateInputField()
		{
			if (!m_AllowInput) return;
			m_AllowInput = false;
			m_OnEndEdit.Invoke(m_Text);
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (!IsActive() || !IsInteractable()) return;
			if (isFocused) DeactivateInputField(); else ActivateInputField();
		}
	}
}
