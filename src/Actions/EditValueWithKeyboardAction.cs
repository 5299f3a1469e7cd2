/*
 * Configures and opens a keyboard editing dialog for one core value. UpdateMember fills the public
 * fields from named members of the bound structure. CommitExecute is reached through the inherited
 * Execute once the execute condition holds. It runs only while IsActive is true, copying those
 * fields onto the global activity and then requesting the dialog.
 */
using HMI.Core;
using HMI.Utils;
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using static Android.App.AlertDialog;

namespace HMI.Actions
{
    internal class EditValueWithKeyboardAction : HMIAction
    {
        /// <summary>
        /// Holds the bound value object itself, so the dialog request refers to the same value the
        /// structure member does.
        /// </summary>
        public CoreValue ValueToEdit;
        public String EditTitle;
        public Boolean IsActive;
        public int DecimalDigits;
        public Boolean EnableDigitGrouping;
       

        public EditValueWithKeyboardAction(CoreStruct coreStruct)
            : base(coreStruct)
        {
            
        }
        public override void UpdateMember(CoreObject member)
        {
            base.UpdateMember(member);
            try
            {
                // Each case casts directly to CoreValue. A member of another type throws, and the
                // catch turns that into a debug trace and leaves the field as it was.
                switch (member.Name)
                {
                    case "IsActive":
                        IsActive = ((CoreValue)member).ValueAsBool();
                        break;
                    case "EditTitle":
                        EditTitle = ((CoreValue)member).ValueAsString(false);
                        break;
                    case "Value":
                        ValueToEdit = (CoreValue)member;
                        break;
                    case "DecimalDigits":
                        DecimalDigits = ((CoreValue)member).ValueAsInt();
                        break;
                    case "EnableDigitGrouping":
                        EnableDigitGrouping = ((CoreValue)member).ValueAsBool();
                        break;
                }
            }
            catch (System.Exception)
            {
                Trace.Debug("Error in UpdateMember() for EditValueWithKeyboardAction");
            }

        }
        protected override void CommitExecute(CoreObject sender)
        {
            if (IsActive)
            {
                Global.Activity.currPanelView.nativeView.mIsGestureLocked = true;
                // Every dialog setting is stored on the shared activity before ShowDialog is
                // called, so the request sees this action's title, digits, grouping and value.
                Global.Activity.EditVariableTitle = EditTitle; 
                Global.Activity.DecimalDigits = DecimalDigits;
                Global.Activity.EnableDigitGrouping = EnableDigitGrouping;
                Global.Activity.ValueToEdit = ValueToEdit;
                // Any positive digit count forces the decimal keyboard; for example, DecimalDigits
                // 2 gives KeyboardType.Decimal. With 0 or a negative count, the keyboard type is
                // derived from the value being edited.
                if (DecimalDigits > 0)
                {
                    Global.Activity.KeyboardType = KeyboardType.Decimal;
                }
                else
                {
                    Global.Activity.KeyboardType = Util.GetKeyboardTypeForValue(ValueToEdit);
                }
                Global.Activity.ShowDialog(1);
                
            }

        }

    }
}
