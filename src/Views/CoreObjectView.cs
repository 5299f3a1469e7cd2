/*
 * Binds an object to a CoreStruct. Member changes from the struct go to UpdateMember, and
 * PostUpdate runs after each change made outside a transaction, or once when the outermost
 * transaction ends. Instantiate wires the struct's events and drives setup in a fixed order,
 * replaying every member inside a transaction. Dispose detaches those handlers. Subclasses hook
 * Initialize, PostInitialize, InitializeChildren, UpdateMember and PostUpdate.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using HMI.Core;
using HMI.Utils;

namespace HMI.Views
{
    /// <summary>
    /// Maintains a linkage between the C# and the CoreObject
    /// </summary>
    public class CoreObjectView : IDisposable
    {
        public CoreStruct coreStruct;

        /// <summary>
        /// Nesting count of open transactions. BeginTransaction raises it, and EndTransaction
        /// lowers it and calls PostUpdate when it reaches zero.
        /// </summary>
        protected int transactionDepth;

        protected Queue<CoreObject> pendingChanges;

        public CoreObjectView parentView;

        protected bool _disposed;

        public bool IsCoreObjectViewInitialized { get; set; }

        public bool IsInTransaction {
            get { return transactionDepth > 0;  }
        }

        /// <summary>
        /// Default virtual constructor
        /// </summary>
        public CoreObjectView()
        {
        }

        /// <summary>
        /// The steps run in order. Initialize sets defaults, InitializeAllMembers overwrites them
        /// from the struct with PostUpdate held back, and EndTransaction then calls PostUpdate
        /// once. Only after that is the view marked initialized and PostInitialize and
        /// InitializeChildren called.
        /// </summary>
        public void Instantiate(CoreStruct theCoreStruct, CoreObjectView theParentView = null)
        {
            this._disposed = false;

            IsCoreObjectViewInitialized = false;
            coreStruct = theCoreStruct;
            if (coreStruct != null)
            {
                // Without a struct, no handlers are attached and no members are replayed, but the
                // setup hooks still run.
                coreStruct.MemberChanged += new CoreStruct.MemberChangedEventHandler(OnMemberChanged);
                coreStruct.OnBeginTransaction += new CoreStruct.BeginTransactionEventHandler(OnBeginTransaction);
                coreStruct.OnEndTransaction += new CoreStruct.EndTransactionEventHandler(OnEndTransaction);
            }

            parentView = theParentView;
            pendingChanges = new Queue<CoreObject>();
            transactionDepth = 0;
            BeginTransaction();
            Initialize();
            InitializeAllMembers();
            EndTransaction();
            IsCoreObjectViewInitialized = true;
            PostInitialize();
            InitializeChildren();
        }

        public CoreObjectView(CoreStruct theCoreStruct, CoreObjectView theParentView = null)
        {
            this.Instantiate(theCoreStruct, theParentView);
        }

        /// <summary>
        /// Removing handlers with new delegate instances works because delegates with the same
        /// target and method compare equal. A second call does nothing.
        /// </summary>
        public virtual void Dispose()
        {
            if (!this._disposed)
            {
                if (coreStruct != null)
                {
                    this.parentView = null;
                    coreStruct.MemberChanged -= new CoreStruct.MemberChangedEventHandler(OnMemberChanged);
                    coreStruct.OnBeginTransaction -= new CoreStruct.BeginTransactionEventHandler(OnBeginTransaction);
                    coreStruct.OnEndTransaction -= new CoreStruct.EndTransactionEventHandler(OnEndTransaction);
                }

                this._disposed = true;
            }
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void PostInitialize()
        {
        }

        /// <summary>
        /// Initialize any children views.
        /// </summary>
        protected virtual void InitializeChildren()
        {
        }

        /// <summary>
        /// Passes every member to OnMemberChanged with null event args, as if each had just
        /// changed; inside a transaction this only calls UpdateMember.
        /// </summary>
        public virtual void InitializeAllMembers()
        {
            if (coreStruct != null)
            {
                foreach (KeyValuePair<string, CoreObject> mkvp in coreStruct.Members)
                {
                    CoreObject memberObj = mkvp.Value;
                    OnMemberChanged(memberObj, null);
                }
            }
        }

        /// <summary>
        /// Looks up the named member and hands it to UpdateMember without calling PostUpdate.
        /// </summary>
        public void UpdateMemberByName(string name)
        {
            if (coreStruct != null)
            {
                UpdateMember(coreStruct.GetMember(name));
            }
        }
        public virtual void UpdateMember(CoreObject member)
        {
        }

        public virtual void PostUpdate()
        {
        }

        public virtual void OnMemberChanged(object sender, EventArgs e)
        {
            // The sender is cast to CoreObject, so this handler expects events raised with the
            // changed member as sender.
            UpdateMember((CoreObject)sender);

            if (!IsInTransaction)
            {
                PostUpdate();
            }
        }

        public void OnBeginTransaction(object sender, EventArgs e)
        {
            BeginTransaction();
        }

        public void BeginTransaction()
        {
            transactionDepth++;
        }

        public void OnEndTransaction(object sender, EventArgs e)
        {
            EndTransaction();
        }

        /// <summary>
        /// Example: Instantiate opens depth 1, and a struct transaction in between raises it to 2;
        /// only the call that brings the depth back to 0 runs PostUpdate. Ending when the depth is
        /// already 0 throws.
        /// </summary>
        public void EndTransaction()
        {
            if (transactionDepth > 0)
            {
                transactionDepth--;

                if (transactionDepth == 0)
                {
                    PostUpdate();
                }
            } else
            {
                throw new InvalidOperationException("CoreObjectView.EndTransaction() called too many times");
            }
        }

        /// <summary>
        /// Does nothing when no remote variable is found.
        /// </summary>
        public void LockRemoteVariable()
        {
            Variables.Variable remoteVar = this.GetRemoteVariable();
            if (remoteVar != null)
            {
                remoteVar.Lock();
            }
        }

        public void UnlockRemoteVariable()
        {
            Variables.Variable remoteVar = this.GetRemoteVariable();
            if (remoteVar != null)
            {
                remoteVar.Unlock();
            }
        }

        /// <summary>
        /// Reads coreStruct without a null check, so it needs a bound struct. It prefers a
        /// "Variable" member over "Value", then follows two references: the member must point to a
        /// CoreValueRef whose target is a Variable, and anything else gives null.
        /// </summary>
        public Variables.Variable GetRemoteVariable()
        {
            CoreValueRef cvr = null;
            if (coreStruct.GetMember("Variable") != null && coreStruct.GetMember("Variable") is CoreValueRef)
            {
                cvr = (coreStruct.GetMember("Variable") as CoreValueRef);
            }
            else if (coreStruct.GetMember("Value") != null && coreStruct.GetMember("Value") is CoreValueRef)
            {
                cvr = (coreStruct.GetMember("Value") as CoreValueRef);
            }

            if (cvr != null && cvr.ReferencedObject is CoreValueRef)
            {
                CoreValueRef cvr2 = (cvr.ReferencedObject as CoreValueRef);
                if (cvr2.ReferencedObject is Variables.Variable)
                {
                    return (cvr2.ReferencedObject as Variables.Variable);
                }
            }
            return null;
        }

        /// <summary>
        /// Depricated Debug method
        /// </summary>
        /// <param name="message"></param>
        /// <param name="name"></param>
        public virtual void PrintState(string message, string name)
        {
            if (this is DisplayObjectView)
                (this as DisplayObjectView).PrintState(message, name);
        }
    }
}
