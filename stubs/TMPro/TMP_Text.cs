// Stand-in for TextMesh Pro's TMP_Text, TextMeshProUGUI and TextMeshPro (TMPro): text and style kept, character info worked out; nothing is drawn.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	[System.Flags]
	public enum FontStyles
	{
		Normal = 0x0,
		Bold = 0x1,
		LowerCase = 0x8,
		UpperCase = 0x10,
		Highlight = 0x200
	}

	public struct TMP_CharacterInfo
	{
		public char character;
		public int index;
		public bool isVisible;
	}

	public class TMP_TextInfo
	{
		public int characterCount;
		public int wordCount;
		public int lineCount;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];

		public void Clear()
		{
			characterCount = 0;
			wordCount = 0;
			lineCount = 0;
		}
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		static readonly Regex RichTextTag = new Regex(@"<[^<>]+>");

		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
		[SerializeField] protected bool m_isRichText = true;

		int m_maxVisibleCharacters = 99999;
		readonly TMP_TextInfo m_textInfo = new TMP_TextInfo();
		bool m_havePropertiesChanged = true;

		public virtual string text
		{
			get { return m_text; }
			set
			{
				if (m_text == value) return;
				m_text = value ?? string.Empty;
				m_havePropertiesChanged = true;
			}
		}

		public void SetText(string sourceText) => text = sourceText;

		public FontStyles fontStyle { get { return m_fontStyle; } set { m_fontStyle = value; m_havePropertiesChanged = true; } }
		public int maxVisibleCharacters { get { return m_maxVisibleCharacters; } set { m_maxVisibleCharacters = value; } }

		// TMP fills this when it builds the mesh; here when asked after a change, or by ForceMeshUpdate.
		public TMP_TextInfo textInfo
		{
			get
			{
				if (m_havePropertiesChanged) ForceMeshUpdate();
				return m_textInfo;
			}
		}

		// The characters shown, rich-text tags left out, each with its index in the source text.
		public void ForceMeshUpdate()
		{
			m_havePropertiesChanged = false;
			m_textInfo.Clear();
			string source = m_text ?? string.Empty;
			int count = 0;
			int i = 0;
			while (i < source.Length)
			{
				if (m_isRichText && source[i] == '<')
				{
					// Any text between angle brackets is dropped as a tag in this stub, unlike
					// TMP, which drops only tags it recognizes and shows others as text.
					Match tag = RichTextTag.Match(source, i);
					if (tag.Success && tag.Index == i)
					{
						i += tag.Length;
						continue;
					}
				}
				if (count == m_textInfo.characterInfo.Length) System.Array.Resize(ref m_textInfo.characterInfo, count * 2);
				char c = source[i];
				if ((m_fontStyle & FontStyles.UpperCase) != 0) c = char.ToUpperInvariant(c);
				else if ((m_fontStyle & FontStyles.LowerCase) != 0) c = char.ToLowerInvariant(c);
				m_textInfo.characterInfo[count] = new TMP_CharacterInfo { character = c, index = i, isVisible = !char.IsWhiteSpace(c) };
				count++;
				i++;
			}
			m_textInfo.characterCount = count;
			string plain = GetParsedText();
			m_textInfo.wordCount = plain.Split(new[] { ' ', '\n', '\t' }, System.StringSplitOptions.RemoveEmptyEntries).Length;
			// Lines are counted only at '\n', so a wrapped paragraph is one line in this stub,
			// unlike TMP, which also counts the lines its word wrapping makes.
			m_textInfo.lineCount = count == 0 ? 0 : plain.Split('\n').Length;
		}

		// The text without its tags.
		public string GetParsedText()
		{
			TMP_TextInfo info = textInfo;
			char[] chars = new char[info.characterCount];
			for (int i = 0; i < info.characterCount; i++) chars[i] = info.characterInfo[i].character;
			return new string(chars);
		}
	}

	public class TextMeshProUGUI : TMP_Text { }
}
