/*
 * Runs procedures as states of one finite-state machine owned by this module. Initialize must run
 * before any other procedure call: it keeps the given FSM manager and creates the machine from the
 * procedures. Every query or start method throws until then. Init only clears both references and
 * reports full progress. Disable destroys the machine through the same manager and forgets both
 * references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarmeVio.Core
{
    public class ProcedureModule : IProcedure, IProcedureModule, IModule
    {
        private float initProgress = 0.0f;
        private string progressDesc = string.Empty;

        private IFsmModule fsmManager;
        /// <summary>
        /// Null until Initialize runs; each accessor below checks it and throws while it is null.
        /// </summary>
        private IFsm<IProcedure> procedureFsm;

        public ProcedureModule()
        {
        }

        public float InitProgress
        {
            get
            {
                return initProgress;
            }
        }

        public string ProgressDesc
        {
            get
            {
                return progressDesc;
            }
        }
        public string ModuleName
        {
            get
            {
                return "流程管理器";
            }
        }

        public ProcedureBase CurrentProcedure
        {
            get
            {
                if (procedureFsm == null)
                {
                    throw new Exception("You must initialize procedure first.");
                }

                // The current state is cast to ProcedureBase, so a state of another type throws
                // InvalidCastException.
                return (ProcedureBase)procedureFsm.CurrentState;
            }
        }

        [Priority(11)]
        public IEnumerator Init()
        {
            // Init clears references but destroys nothing, so Initialize has to come after Init
            // for its machine to be kept.
            fsmManager = null;
            procedureFsm = null;

            initProgress = 1.0f;

            yield break;
        }

        public void Start()
        {

        }

        public void Update()
        {

        }

        public void Disable()
        {
            // The machine is destroyed through the manager that created it, and both fields are
            // cleared, so the accessors throw again until the next Initialize.
            if (fsmManager != null)
            {
                if (procedureFsm != null)
                {
                    fsmManager.DestroyFsm(procedureFsm);
                    procedureFsm = null;
                }
                fsmManager = null;
            }
        }

        /// <summary>
        /// 初始化流程管理器。
        /// </summary>
        /// <param name="fsmManager">有限状态机管理器。</param>
        /// <param name="procedures">流程管理器包含的流程。</param>
        public void Initialize(IFsmModule fsmManager, params ProcedureBase[] procedures)
        {
            // A null manager throws before any field changes, leaving an earlier machine in place.
            if (fsmManager == null)
            {
                throw new Exception("FSM manager is invalid.");
            }

            this.fsmManager = fsmManager;
            // The module itself is passed as the machine's owner, and the given procedures become
            // its states.
            procedureFsm = this.fsmManager.CreateFsm<IProcedure>(this, procedures);
        }

        /// <summary>
        /// 开始流程。
        /// </summary>
        /// <typeparam name="T">要开始的流程类型。</typeparam>
        public void StartProcedure<T>() where T : ProcedureBase
        {
            if (procedureFsm == null)
            {
                throw new Exception("You must initialize procedure first.");
            }

            procedureFsm.Start<T>();
        }

        /// <summary>
        /// 开始流程。
        /// </summary>
        /// <param name="procedureType">要开始的流程类型。</param>
        public void StartProcedure(Type procedureType)
        {
            if (procedureFsm == null)
            {
                throw new Exception("You must initialize procedure first.");
            }

            // Unlike the generic overload, nothing here limits procedureType to ProcedureBase
            // types; the machine receives it unchecked.
            procedureFsm.Start(procedureType);
        }

        /// <summary>
        /// 获取流程。
        /// </summary>
        /// <typeparam name="T">要获取的流程类型。</typeparam>
        /// <returns>要获取的流程。</returns>
        public ProcedureBase GetProcedure<T>() where T : ProcedureBase
        {
            if (procedureFsm == null)
            {
                throw new Exception("You must initialize procedure first.");
            }

            return procedureFsm.GetState<T>();
        }

        /// <summary>
        /// 获取流程。
        /// </summary>
        /// <param name="procedureType">要获取的流程类型。</param>
        /// <returns>要获取的流程。</returns>
        public ProcedureBase GetProcedure(Type procedureType)
        {
            if (procedureFsm == null)
            {
                throw new Exception("You must initialize procedure first.");
            }

            // The state is cast to ProcedureBase, so a state of another type throws; the generic
            // overload returns GetState<T> without a cast.
            return (ProcedureBase)procedureFsm.GetState(procedureType);
        }

        /// <summary>
        /// 是否存在流程。
        /// </summary>
        /// <typeparam name="T">要检查的流程类型。</typeparam>
        /// <returns>是否存在流程。</returns>
        public bool HasProcedure<T>() where T : ProcedureBase
        {
            if (procedureFsm == null)
            {
                throw new Exception("You must initialize procedure first.");
            }

            return procedureFsm.HasState<T>();
        }

        /// <summary>
        /// 是否存在流程。
        /// </summary>
        /// <param name="procedureType">要检查的流程类型。</param>
        /// <returns>是否存在流程。</returns>
        public bool HasProcedure(Type procedureType)
        {
            if (procedureFsm == null)
            {
                throw new Exception("You must initialize procedure first.");
            }

            // Callers can test with this before GetProcedure, but it also requires Initialize
            // first.
            return procedureFsm.HasState(procedureType);
        }
    }
}
