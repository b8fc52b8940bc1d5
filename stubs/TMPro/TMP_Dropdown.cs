// Stand-in for TextMesh Pro's TMP_Dropdown (TMPro): a list of options and the chosen index, raising onValueChanged.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	/// <summary>
	/// There is no click, submit or cancel handler, so nothing opens a list; unlike TextMesh Pro,
	/// only setting value changes the choice.
	/// </summary>
	public class TMP_Dropdown : Selectable
	{
		public class OptionData
		{
			public OptionData() { }
			public OptionData(string text) { this.text = text; }

			public string text { get; set; }
			public Sprite image { get; set; }
		}

		public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] TMP_Text m_CaptionText;
		[SerializeField] Image m_CaptionImage;
		[SerializeField] int m_Value;
		[SerializeField] List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

		public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public List<OptionData> options
		{
			get { return m_Options; }
			set { m_Options = value; RefreshShownValue(); }
		}

		public int value
		{
			get { return m_Value; }
			set { SetValue(value, true); }
		}

		void SetValue(int input, bool sendCallback)
		{
			int newValue = Mathf.Clamp(input, 0, System.Math.Max(0, m_Options.Count - 1));
			if (m_Value == newValue) return;
			m_Value = newValue;
			RefreshShownValue();
			if (sendCallback) m_OnValueChanged.Invoke(m_Value);
		}

		// Shows the chosen option's text and image in the caption.
		public void RefreshShownValue()
		{
			OptionData data = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : new OptionData();
			if (m_CaptionText != null) m_CaptionText.text = data.text ?? "";
			if (m_CaptionImage != null)
			{
				m_CaptionImage.sprite = data.image;
				m_CaptionImage.enabled = data.image != null;
			}
		}

		public void AddOptions(List<string> options)
		{
			foreach (string option in options) m_Options.Add(new OptionData(option));
			RefreshShownValue();
		}
	}
}
