// Stand-in for the host, ABBYY FlexiCapture: the scripting interfaces that the library calls, with
// only the members it calls. The real host hands these objects to the stage and rule scripts.
using System.Collections.Generic;

namespace ABBYY.FlexiCapture
{
    public enum TExportFieldType
    {
        EFT_TextField,
        EFT_Class,
        EFT_Table,
        EFT_RepeatingGroup,
        EFT_GroupInChild
    }

    public interface IProject
    {
        int Id { get; }
        string Name { get; }
        IProperties EnvironmentVariables { get; }
    }

    public interface IUserInfo
    {
        string Name { get; }
    }

    public interface IBatch
    {
        int Id { get; }
        string Name { get; }
        IProject Project { get; }
        IUserInfo CreatedBy { get; }
        IProperties Properties { get; }
        IUserAttachments Attachments { get; }
        IDocuments Documents { get; }
        string Comment { get; set; }
    }

    public interface IDocuments : IEnumerable<IDocument>
    {
        int Count { get; }
        IDocument this[int index] { get; }
    }

    public interface IDocument
    {
        int Id { get; }
        int InternalId { get; }
        IBatch Batch { get; }
        IProperties Properties { get; }
        IFields Children { get; }
        IPages Pages { get; }
        string Comment { get; set; }
    }

    public interface IPages : IEnumerable<IPage>
    {
    }

    public interface IPage
    {
        /// <summary>The section of a Document Definition that recognition matched to the page; empty while unmatched.</summary>
        string SectionName { get; }
    }

    public interface IProperty
    {
        string Name { get; }
        string Value { get; }
    }

    public interface IProperties : IEnumerable<IProperty>
    {
        bool Has(string name);
        /// <summary>An empty string when the name is not set.</summary>
        string Get(string name);
        void Set(string name, string value);
    }

    public interface IUserAttachment
    {
        string AsString { get; set; }
        void UploadAttachment();
    }

    public interface IUserAttachments
    {
        bool Has(string name);
        IUserAttachment Get(string name);
        IUserAttachment AddNew(string name);
        void Delete(string name);
    }

    public interface IField
    {
        string Name { get; }
        string FullName { get; }
        TExportFieldType Type { get; }
        object Value { get; }
        IFields Children { get; }
        IFieldItems Items { get; }
    }

    public interface IFields : IEnumerable<IField>
    {
    }

    public interface IFieldItems : IEnumerable<IField>
    {
    }

    public interface IProcessingCallback
    {
        void ReportError(string message);
        void ReportWarning(string message);
    }

    public interface IRuleContext
    {
        IFields Fields { get; }
        IDocument Document { get; }
        bool CheckSucceeded { get; set; }
        string ErrorMessage { get; set; }
    }
}

namespace ABBYY.FlexiCapture.FCTools
{
    /// <summary>The project the host runs the scripts in.</summary>
    public static class ScriptContext
    {
        public static IProject Project { get; set; }
    }
}
