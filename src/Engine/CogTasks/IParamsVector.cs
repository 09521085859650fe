/*
 * A vector of doubles that can be addressed by integer index or by parameter definition;
 * ContainsParam reports whether a definition is present.
 */
namespace Galtenor.Engine.CogTasks
{
    public interface IParamsVector
    {
        int Size { get; }

        double this[int i]
        {
            get;
            set;
        }

        double this[ParamDefinition i]
        {
            get;
            set;
        }

        double GetAt(int index);

        double Get(ParamDefinition param);

        void Set(ParamDefinition param, double value);

        void SetAt(int index, double value);

        bool ContainsParam(ParamDefinition param);
    }
}
