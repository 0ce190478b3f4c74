using Autodesk.Revit.DB;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// The coordination models linked into one document, in the order they were added, with the
    /// scene bounds computed over its shared-coordinates models (null until computed).
    /// </summary>
    public class CoordinationModelSet : IEnumerable<CoordinationModel>
    {
        #region Public Methods
        public void AddCoordinationModel(CoordinationModel coordinationModel)
        {
            m_CoordinationModels.Add(coordinationModel);
        }

        public IEnumerator<CoordinationModel> GetEnumerator()
        {
            return m_CoordinationModels.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion Public Methods

        #region Properties
        public int Count
        {
            get
            {
                return m_CoordinationModels.Count;
            }
        }

        public XYZ LowerBound { get; set; }

        public XYZ UpperBound { get; set; }
        #endregion Properties

        #region Member Variables
        private List<CoordinationModel> m_CoordinationModels = new List<CoordinationModel>();
        #endregion Member Variables
    }
}
