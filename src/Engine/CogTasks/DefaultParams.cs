using System.Collections.Generic;

namespace Galtenor.Engine.CogTasks
{
    /// <summary>
    /// Difficulty params for a first session, and copies of stored ones extended with every known
    /// param; a param starts at its Min.
    /// </summary>
    public class DefaultParams
    {
        public ParamsVector GetDefaults()
        {
            return new ParamsVector(AddMissing(new List<KeyValuePair<ParamDefinition, double>>()));
        }

        public ParamsVector CloneVector(ParamsVector source)
        {
            if (source == null)
            {
                return GetDefaults();
            }
            return new ParamsVector(AddMissing(new List<KeyValuePair<ParamDefinition, double>>(source)));
        }

        /// <summary>
        /// Stored entries are copied over; rows and columns of added params are those of the
        /// identity.
        /// </summary>
        public ParamsMatrix CloneMatrix(ParamsMatrix source)
        {
            if (source == null)
            {
                return new ParamsMatrix(GetDefaults());
            }

            var values = new List<KeyValuePair<ParamDefinition, double>>();
            foreach (var pdef in source.Params)
            {
                values.Add(new KeyValuePair<ParamDefinition, double>(pdef, 0));
            }
            var result = new ParamsMatrix(new ParamsVector(AddMissing(values)));
            foreach (var i in source.Params)
            {
                foreach (var j in source.Params)
                {
                    result[i, j] = source[i, j];
                }
            }
            return result;
        }

        private static List<KeyValuePair<ParamDefinition, double>> AddMissing(List<KeyValuePair<ParamDefinition, double>> values)
        {
            foreach (var paramSet in KnownParams.All)
            {
                foreach (var pdef in paramSet)
                {
                    if (!values.Exists(p => p.Key.Equals(pdef)))
                    {
                        values.Add(new KeyValuePair<ParamDefinition, double>(pdef, pdef.Min));
                    }
                }
            }
            return values;
        }
    }
}
