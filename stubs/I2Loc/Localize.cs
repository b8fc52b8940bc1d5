// Stand-in for I2 Localization's Localize component (I2.Loc): puts its term's translation into the text component of its object.
using System.Reflection;
using UnityEngine;

namespace I2.Loc
{
	public class Localize : MonoBehaviour
	{
		[SerializeField]
		string mTerm = string.Empty;

		// The language last shown, so that an unchanged language is not applied twice.
		string localizedLanguage;

		public string Term
		{
			get { return mTerm; }
			set { SetTerm(value); }
		}

		public void SetTerm(string primary)
		{
			if (!string.IsNullOrEmpty(primary))
				mTerm = primary;
			OnLocalize(true);
		}

		void OnEnable()
		{
			OnLocalize();
		}

		// Sets the translation on the object's text component (any component with a settable string `text`, e.g. TextMeshProUGUI or
		// Text); a missing translation leaves the text as it is, as I2 does.
		public void OnLocalize(bool Force = false)
		{
			if (!Force && (!enabled || !gameObject.activeInHierarchy))
				return;
			string language = LocalizationManager.CurrentLanguage;
			if (!Force && localizedLanguage == language)
				return;
			localizedLanguage = language;
			if (string.IsNullOrEmpty(mTerm))
				return;
			string translation = LocalizationManager.GetTranslation(mTerm);
			if (translation == null)
				return;
			foreach (Component component in GetComponents<Component>())
			{
				PropertyInfo text = component.GetType().GetProperty("text", BindingFlags.Instance | BindingFlags.Public, null, typeof(string), new System.Type[0], null);
				if (text != null && text.CanWrite)
				{
					text.SetValue(component, translation);
					return;
				}
			}
		}
	}
}
