/*
 * Stores named VC_FormFactory subforms in one dictionary so that callers can save a subform and
 * later fetch the form, its stack layout view or its XML by that name. SaveForm adds or replaces
 * an entry, HasSubForm checks for one, and the three getters throw InvalidOperationException when
 * the name is absent. Clean drops every stored entry at once.
 */
using System.Collections.Generic;
using LandeTec.Ui.Controls;
using Xamarin.Forms;

namespace LandeTec.Application.FormFactory {
    public class SubformContainer
    {
        /// <summary>
        /// Keys use the default string comparer, so names match exactly and case-sensitively:
        /// "Main" and "main" are two separate subforms.
        /// </summary>
        private Dictionary<string, VC_FormFactory> _subForms = new Dictionary<string, VC_FormFactory>();
  
        /// <summary>
        /// A new name is always added and returns true. An existing name is overwritten and returns
        /// true unless preserveSate is set; in that case the stored form is kept and the method
        /// returns false without replacing it.
        /// </summary>
        public bool SaveForm(string subFormName, VC_FormFactory form, bool preserveSate = false)
        {
            bool outcome = true;

            if (_subForms.ContainsKey(subFormName)) {

                if(!preserveSate) {
                    _subForms[subFormName] = form;
                }else {
                    outcome = false;
                }
            }else {
                _subForms.Add(subFormName, form);
            }

            return outcome;
        }

        /// <summary>
        /// GetForm, GetFormView and GetFormXML all throw rather than return null for an unknown
        /// name, so callers that are unsure should test HasSubForm first.
        /// </summary>
        public VC_FormFactory GetForm(string subFormName)
        {
            if (_subForms.ContainsKey(subFormName))
            {
                return _subForms[subFormName];
            }
            throw new System.InvalidOperationException("Failed to find sub-FormatException with the name of" + subFormName);
        }

        public VC_StackLayout GetFormView(string subFormName)
        {
            if (_subForms.ContainsKey(subFormName))
            {
                return _subForms[subFormName].getForm();
            }
            throw new System.InvalidOperationException("Failed to find sub-FormatException with the name of" + subFormName);
        }

        public bool HasSubForm(string subFormName) {
            return _subForms.ContainsKey(subFormName);
        }

        public string GetFormXML(string subFormName)
        {
            if (_subForms.ContainsKey(subFormName))
            {
                return _subForms[subFormName].getFormXML();
            }
            throw new System.InvalidOperationException("Failed to find sub-FormatException with the name of" + subFormName);
        }

        public void Clean() {
            // A fresh dictionary is assigned, so nothing saved before this call can be reached
            // through this container any more.
            _subForms = new Dictionary<string, VC_FormFactory>();
        }
    }
}
