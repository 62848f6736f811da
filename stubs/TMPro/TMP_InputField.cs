// Stand-in for TMPro.TMP_InputField (TextMeshPro package): keeps its text; the host types into the focused field (InputHost.Type) and submits it.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        /// <summary>The field that has the keyboard focus (activated and not ended since).</summary>
        internal static TMP_InputField Focused { get; private set; }

        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public SubmitEvent onSubmit
        {
            get { return m_OnSubmit; }
            set { m_OnSubmit = value; }
        }

        /// <summary>The text; the text component (if any) shows it.</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                m_Text = value ?? string.Empty;
                if (m_TextComponent != null)
                {
                    m_TextComponent.text = m_Text;
                }
            }
        }

        public TMP_Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; }
        }

        /// <summary>Gives the field the focus, as TextMeshPro does only while it is active.</summary>
        public void ActivateInputField()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            if (Focused != null && Focused != this)
            {
                Focused.DeactivateInputField();
            }
            Focused = this;
        }

        /// <summary>Ends editing: the field loses focus and onEndEdit gets the text.</summary>
        public void DeactivateInputField()
        {
            if (Focused != this)
            {
                return;
            }
            Focused = null;
            m_OnEndEdit?.Invoke(m_Text);
        }

        /// <summary>A disabled field ends editing, as TextMeshPro's does.</summary>
        private void OnDisable()
        {
            DeactivateInputField();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        /// <summary>Typing: the characters are added to the text; submitting raises onSubmit, then ends editing.</summary>
        internal void TypeText(string characters, bool submit)
        {
            text = m_Text + characters;
            if (submit)
            {
                m_OnSubmit?.Invoke(m_Text);
                DeactivateInputField();
            }
        }
    }
}
