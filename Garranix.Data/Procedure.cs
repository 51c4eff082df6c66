using System.Collections.Generic;
using System.Data;

namespace Garranix.Data
{
    /// <summary>
    /// The parameters of a stored procedure call; output values are copied back into them.
    /// </summary>
    public class Procedure
    {
        public List<ProcedureParameter> Parameters { get; private set; }

        public Procedure()
        {
            this.Parameters = new List<ProcedureParameter>();
        }
    }

    public class ProcedureParameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public ParameterDirection Direction { get; set; }
    }
}
