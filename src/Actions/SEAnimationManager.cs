/*
 * Sequence manager for animations. It builds one SEAnimation per element of the struct's
 * "Animations" array and makes named ones reachable through NotifyItemNamed, which is how
 * StartAnimationAction starts them.
 */
using HMI.Core;
using HMI.Utils;

namespace HMI.Actions
{
	public class SEAnimationManager : SequenceManager
	{
		public SEAnimationManager (CoreStruct coreStruct) : base(coreStruct)
		{
		}
		
		
		#region *** Core Parsing Methods
		/// <summary>
		/// Called from the SequenceManager constructor, so only base-class fields are ready at this
		/// point.
		/// </summary>
		protected override void ParseCoreStruct(CoreStruct coreStruct)
		{
			const string method = "ParseCoreStruct()";
			mCoreStruct = coreStruct;

            CoreArray animations = mCoreStruct.GetMember("Animations") as CoreArray;
            AddAnimationCoreArray(animations);
		}

        /// <summary>
        /// Can also be called later to add more animations. A null array is ignored.
        /// </summary>
        public void AddAnimationCoreArray(CoreArray array)
        {
            if (array == null)
            {
                return;
            }

            foreach (CoreObject obj in array.elements)
            {
                SEAnimation animation = AnimationFactory.CreateAnimation(obj as CoreStruct);
                // Elements that the factory can't turn into an animation are skipped.
                if (animation != null)
                {
                    AddItem(animation);
                    // Every created animation is added to the item list and started with the
                    // manager. Only named ones can be started by name.
                    if (!string.IsNullOrEmpty(animation.Name))
                    {
                        // On a duplicate name the first animation keeps the name. The later one
                        // still runs with the manager but can't be reached by name.
                        if (!mNamedItems.ContainsKey(animation.Name))
                        {
                            mNamedItems.Add(animation.Name, animation);
                        }
                        else
                        {
                            string msg = string.Format("Conflicting animation name found for animation with name {0}", animation.Name);
                            Trace.Debug(msg);
                        }
                    }
                }
            }
        }
		#endregion
	}
}
