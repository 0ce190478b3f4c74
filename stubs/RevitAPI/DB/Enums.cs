// Stand-in for the CAD host's API (Autodesk.Revit.*): plain, with real behaviour only where the plug-in's logic runs through it.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Only the categories the plug-in uses are members, a small part of the host's enum, so
    /// Enum.IsDefined in DirectShape.IsValidCategoryId rejects many categories here that the host
    /// accepts.
    /// </summary>
    public enum BuiltInCategory
    {
        OST_Ramps = -2000180,
        OST_CableTrayFitting = -2008126,
        OST_StructConnections = -2009030,
        OST_Planting = -2001360,
        OST_Mass = -2003400,
        OST_DuctTerminal = -2008013,
        OST_CommunicationDevices = -2008081,
        OST_PipingSystem = -2008043,
        OST_PlumbingFixtures = -2001160,
        OST_Ceilings = -2000038,
        OST_ConduitFitting = -2008128,
        OST_Sprinklers = -2008099,
        OST_Doors = -2000023,
        OST_LightingDevices = -2008087,
        OST_Parking = -2001180,
        OST_DuctCurves = -2008000,
        OST_Conduit = -2008132,
        OST_StructuralTruss = -2001336,
        OST_Site = -2001260,
        OST_DuctSystem = -2008015,
        OST_DuctAccessory = -2008016,
        OST_FurnitureSystems = -2001100,
        OST_PipeCurves = -2008044,
        OST_Topography = -2001340,
        OST_StructuralFraming = -2001320,
        OST_ElectricalFixtures = -2001060,
        OST_DataDevices = -2008083,
        OST_LightingFixtures = -2001120,
        OST_GenericModel = -2000151,
        OST_ElectricalEquipment = -2001040,
        OST_CurtainWallPanels = -2000170,
        OST_FireAlarmDevices = -2008085,
        OST_Roads = -2001220,
        OST_Floors = -2000032,
        OST_Windows = -2000014,
        OST_Parts = -2000269,
        OST_Columns = -2000100,
        OST_GenericAnnotation = -2000150,
        OST_CurtainWallMullions = -2000171,
        OST_Walls = -2000011,
        OST_PipeFitting = -2008049,
        OST_StructuralColumns = -2001330,
        OST_CableTray = -2008130,
        OST_StructuralStiffener = -2001354,
        OST_Entourage = -2001370,
        OST_NurseCallDevices = -2008077,
        OST_Roofs = -2000035,
        OST_Rebar = -2009000,
        OST_DuctFitting = -2008010,
        OST_SpecialityEquipment = -2001350,
        OST_PipeAccessory = -2008055,
        OST_StructuralFoundation = -2001300,
        OST_SecurityDevices = -2008079,
        OST_StructuralFramingSystem = -2001327,
        OST_Casework = -2001000,
        OST_MechanicalEquipment = -2001140,
        OST_Furniture = -2000080,
        OST_Stairs = -2000120,
        OST_Coordination_Model = -2000982,
        OST_PipeSegments = -2008163,
        OST_Curtain_Systems = -2000090,
        OST_PlaceHolderDucts = -2008160,
        OST_Lines = -2000051,
        OST_CableTrayRun = -2008150,
        OST_PlaceHolderPipes = -2008161,
        OST_Coupler = -2009060,
        OST_FabricAreas = -2009017,
    }

    // The plug-in also casts (BuiltInParameter)(-1154675), the model-path ("Name") parameter.
    public enum BuiltInParameter
    {
        /// <summary>
        /// This is the only named member; the host's enum names many more parameters.
        /// </summary>
        ELEM_TYPE_PARAM = -1002052,
    }

    public enum ChangePriority { FabricationPart = 17 }

    public enum UndoOperation { TransactionCommitted = 0, TransactionUndone = 1, TransactionRedone = 2 }

    /// <summary>
    /// The host's enum has further members after Committed, which this stub does not define.
    /// </summary>
    public enum TransactionStatus { Uninitialized = 0, Started = 1, RolledBack = 2, Committed = 3 }

    /// <summary>
    /// Only Error is defined; the host also has other severities, such as Warning.
    /// </summary>
    public enum FailureSeverity { Error = 2 }

    public enum DisplayStyle { Shading = 3, ShadingWithEdges = 4 }

    public static class LabelUtils
    {
        // English labels, as the host shows them.
        private static readonly Dictionary<BuiltInCategory, string> s_Labels = new Dictionary<BuiltInCategory, string>
        {
            { BuiltInCategory.OST_Ramps, "Ramps" },
            { BuiltInCategory.OST_CableTrayFitting, "Cable Tray Fittings" },
            { BuiltInCategory.OST_StructConnections, "Structural Connections" },
            { BuiltInCategory.OST_Planting, "Planting" },
            { BuiltInCategory.OST_Mass, "Mass" },
            { BuiltInCategory.OST_DuctTerminal, "Air Terminals" },
            { BuiltInCategory.OST_CommunicationDevices, "Communication Devices" },
            { BuiltInCategory.OST_PipingSystem, "Piping Systems" },
            { BuiltInCategory.OST_PlumbingFixtures, "Plumbing Fixtures" },
            { BuiltInCategory.OST_Ceilings, "Ceilings" },
            { BuiltInCategory.OST_ConduitFitting, "Conduit Fittings" },
            { BuiltInCategory.OST_Sprinklers, "Sprinklers" },
            { BuiltInCategory.OST_Doors, "Doors" },
            { BuiltInCategory.OST_LightingDevices, "Lighting Devices" },
            { BuiltInCategory.OST_Parking, "Parking" },
            { BuiltInCategory.OST_DuctCurves, "Ducts" },
            { BuiltInCategory.OST_Conduit, "Conduits" },
            { BuiltInCategory.OST_StructuralTruss, "Structural Trusses" },
            { BuiltInCategory.OST_Site, "Site" },
            { BuiltInCategory.OST_DuctSystem, "Duct Systems" },
            { BuiltInCategory.OST_DuctAccessory, "Duct Accessories" },
            { BuiltInCategory.OST_FurnitureSystems, "Furniture Systems" },
            { BuiltInCategory.OST_PipeCurves, "Pipes" },
            { BuiltInCategory.OST_Topography, "Topography" },
            { BuiltInCategory.OST_StructuralFraming, "Structural Framing" },
            { BuiltInCategory.OST_ElectricalFixtures, "Electrical Fixtures" },
            { BuiltInCategory.OST_DataDevices, "Data Devices" },
            { BuiltInCategory.OST_LightingFixtures, "Lighting Fixtures" },
            { BuiltInCategory.OST_GenericModel, "Generic Models" },
            { BuiltInCategory.OST_ElectricalEquipment, "Electrical Equipment" },
            { BuiltInCategory.OST_CurtainWallPanels, "Curtain Panels" },
            { BuiltInCategory.OST_FireAlarmDevices, "Fire Alarm Devices" },
            { BuiltInCategory.OST_Roads, "Roads" },
            { BuiltInCategory.OST_Floors, "Floors" },
            { BuiltInCategory.OST_Windows, "Windows" },
            { BuiltInCategory.OST_Parts, "Parts" },
            { BuiltInCategory.OST_Columns, "Columns" },
            { BuiltInCategory.OST_GenericAnnotation, "Generic Annotations" },
            { BuiltInCategory.OST_CurtainWallMullions, "Curtain Wall Mullions" },
            { BuiltInCategory.OST_Walls, "Walls" },
            { BuiltInCategory.OST_PipeFitting, "Pipe Fittings" },
            { BuiltInCategory.OST_StructuralColumns, "Structural Columns" },
            { BuiltInCategory.OST_CableTray, "Cable Trays" },
            { BuiltInCategory.OST_StructuralStiffener, "Structural Stiffeners" },
            { BuiltInCategory.OST_Entourage, "Entourage" },
            { BuiltInCategory.OST_NurseCallDevices, "Nurse Call Devices" },
            { BuiltInCategory.OST_Roofs, "Roofs" },
            { BuiltInCategory.OST_Rebar, "Structural Rebar" },
            { BuiltInCategory.OST_DuctFitting, "Duct Fittings" },
            { BuiltInCategory.OST_SpecialityEquipment, "Specialty Equipment" },
            { BuiltInCategory.OST_PipeAccessory, "Pipe Accessories" },
            { BuiltInCategory.OST_StructuralFoundation, "Structural Foundations" },
            { BuiltInCategory.OST_SecurityDevices, "Security Devices" },
            { BuiltInCategory.OST_StructuralFramingSystem, "Structural Beam Systems" },
            { BuiltInCategory.OST_Casework, "Casework" },
            { BuiltInCategory.OST_MechanicalEquipment, "Mechanical Equipment" },
            { BuiltInCategory.OST_Furniture, "Furniture" },
            { BuiltInCategory.OST_Stairs, "Stairs" },
            { BuiltInCategory.OST_Coordination_Model, "Coordination Model" },
            { BuiltInCategory.OST_PipeSegments, "Pipe Segments" },
            { BuiltInCategory.OST_Curtain_Systems, "Curtain Systems" },
            { BuiltInCategory.OST_PlaceHolderDucts, "Duct Placeholders" },
            { BuiltInCategory.OST_Lines, "Lines" },
            { BuiltInCategory.OST_CableTrayRun, "Cable Tray Runs" },
            { BuiltInCategory.OST_PlaceHolderPipes, "Pipe Placeholders" },
            { BuiltInCategory.OST_Coupler, "Structural Rebar Couplers" },
            { BuiltInCategory.OST_FabricAreas, "Structural Fabric Areas" },
        };

        public static string GetLabelFor(BuiltInCategory builtInCategory)
        {
            string label;
            // Any category missing from the table throws here; the host's labels follow the
            // language of the running host, while this table holds English only.
            if (!s_Labels.TryGetValue(builtInCategory, out label)) throw new Exceptions.ArgumentException("The category is not a valid built-in category.");
            return label;
        }
    }
}
