/*
 * Maps one cog task run to a row of the cogtask_sessions table through SQLite4Unity3d attributes.
 * The parameter objects are stored as text columns. Each string property serializes its object on
 * read and deserializes on write, and an Ignore-marked object property shares the same backing
 * field. Code therefore works with objects while the table sees only strings, and a null object is
 * stored and read back as null.
 */
using System;

using Galtenor.Engine.Database;
using Galtenor.Engine.Tools;

using SQLite4Unity3d;


namespace Galtenor.Engine.CogTasks
{
	// инфа о сессии выполнения тренинга
	// используется для сохранения информации в таблицу БД и чтения оттуда
	[Table("cogtask_sessions")]
	public class CogTaskSession
	{
		#region fields

		public CogTaskSession() { }

		/// <summary>
		/// Stays -1 until the auto-increment Id is filled from the database.
		/// </summary>
		private int id = -1;

        private ParamsVector diffParams;
        private ParamsMatrix depMatrix;
        private ParamsDict<string> additionalParams;

        #endregion

		#region table fields

		[PrimaryKey, AutoIncrement]
		public int      Id                { get { return id; } set { id = value; } }
		public CogTaskKind TaskKind          { get; set; }
		public System.DateTime TimeStarted         { get; set; }
		public System.DateTime TimeCompleted       { get; set; }
		/// <summary>
		/// Seconds of play with paused and held time removed, as filled in by
		/// CogTaskExecutionManager.ReportScore.
		/// </summary>
		public double DeltaTimePlayed    { get; set; }
		public double Score     { get; set; }

		[Column("DifficultyParams")]
        public string _DiffParamsStr
		{
			get
			{
                return (diffParams != null) ? diffParams.Serialize() : null;
			}
			set
			{
				if (value == null) diffParams = null;
				else
				{
					diffParams = ParamsVector.Deserialize( value );
				}
			}
		}

        [Ignore]
        public ParamsVector DifficultyParams { get { return diffParams; } set { diffParams = value; } }

        [Column("DependencyMatrix")]
        public string _DepMatrixStr
        {
            get
            {
                return depMatrix != null ? depMatrix.Serialize() : null;
            }
            set
            {
                if (value == null) depMatrix = null;
                else depMatrix = ParamsMatrix.Deserialize( value );
            }
        }

        [Ignore]
        public ParamsMatrix DependencyMatrix { get { return depMatrix; } set { depMatrix = value; } }

        [Column("AdditionalParams")]
        public string _AddParamsStr
        {
            get
            {
                return additionalParams != null ? additionalParams.Serialize() : null;
            }
            set
            {
                if (value == null) additionalParams = null;
                else additionalParams = ParamsDict<string>.Deserialize( value );
            }
        }

        [Ignore]
        public ParamsDict<string> AdditionalParams { get { return additionalParams; } set { additionalParams = value; } }

        #endregion

        /// <summary>
        /// Shows the difficulty params in serialized form; the matrix and additional params are
        /// left out.
        /// </summary>
        public override string ToString()
		{
			return string.Format("[CogTaskSession: Id={0}, TaskKind={1}, TimeStarted={2}, TimeCompleted={3}, TimePlayed={4}, _DiffParamsStr={5}]",
				Id, TaskKind, TimeStarted, TimeCompleted, DeltaTimePlayed, _DiffParamsStr);
		}
	}

}
