using System;

namespace GarmeVio.Core
{
    /// <summary>
    /// The owner of the procedure machine.
    /// </summary>
    public interface IProcedure
    {
    }

    /// <summary>
    /// The calls ProcedureModule offers.
    /// </summary>
    public interface IProcedureModule
    {
        ProcedureBase CurrentProcedure { get; }
        void Initialize(IFsmModule fsmManager, params ProcedureBase[] procedures);
        void StartProcedure<T>() where T : ProcedureBase;
        void StartProcedure(Type procedureType);
        ProcedureBase GetProcedure<T>() where T : ProcedureBase;
        ProcedureBase GetProcedure(Type procedureType);
        bool HasProcedure<T>() where T : ProcedureBase;
        bool HasProcedure(Type procedureType);
    }

    /// <summary>
    /// A procedure of the game: a state of the procedure machine.
    /// </summary>
    public abstract class ProcedureBase : FsmState<IProcedure>
    {
    }
}
