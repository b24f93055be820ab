// Stand-in for the host, ABBYY FlexiCapture: plain in-memory objects behind its scripting interfaces,
// so that the host's part (the example, the tests) can build a project, a batch and a rule context.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ABBYY.FlexiCapture
{
    /// <summary>
    /// In-memory objects behind the host's scripting interfaces. A batch numbers its documents from
    /// 1 in the order AddDocument is called, and every page starts with an empty SectionName.
    /// Property bags are string dictionaries in which a missing name reads as an empty string.
    /// Attachments are kept by name, so asking for a missing one throws KeyNotFoundException and
    /// adding a duplicate name throws ArgumentException. ProcessingCallback keeps reported errors
    /// and warnings in lists, and RuleContext starts with CheckSucceeded true.
    /// </summary>
    public class Project : IProject
    {
        public Project(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }
        public string Name { get; }
        public IProperties EnvironmentVariables { get; } = new PropertyCollection();
    }

    public class UserInfo : IUserInfo
    {
        public UserInfo(string name) => Name = name;
        public string Name { get; }
    }

    public class Batch : IBatch
    {
        private readonly DocumentList _documents = new DocumentList();

        public Batch(IProject project, int id, string name, string creator)
        {
            Project = project;
            Id = id;
            Name = name;
            CreatedBy = new UserInfo(creator);
        }

        public int Id { get; }
        public string Name { get; }
        public IProject Project { get; }
        public IUserInfo CreatedBy { get; }
        public IProperties Properties { get; } = new PropertyCollection();
        public IUserAttachments Attachments { get; } = new UserAttachments();
        public IDocuments Documents => _documents;
        public string Comment { get; set; }

        public Document AddDocument(int pageCount)
        {
            var document = new Document(this, _documents.Count + 1, pageCount);
            _documents.Add(document);
            return document;
        }
    }

    public class DocumentList : List<IDocument>, IDocuments
    {
    }

    public class Document : IDocument
    {
        public Document(IBatch batch, int id, int pageCount)
        {
            Batch = batch;
            Id = id;
            InternalId = id;
            Pages = new PageList(Enumerable.Range(0, pageCount).Select(_ => new Page()));
        }

        public int Id { get; }
        public int InternalId { get; }
        public IBatch Batch { get; }
        public IProperties Properties { get; } = new PropertyCollection();
        public FieldList Children { get; } = new FieldList();
        IFields IDocument.Children => Children;
        public PageList Pages { get; }
        IPages IDocument.Pages => Pages;
        public string Comment { get; set; }
    }

    public class PageList : List<Page>, IPages
    {
        public PageList(IEnumerable<Page> pages) : base(pages) { }
        IEnumerator<IPage> IEnumerable<IPage>.GetEnumerator() => GetEnumerator();
    }

    public class Page : IPage
    {
        /// <summary>Recognition sets it when it matches the page to a section.</summary>
        public string SectionName { get; set; } = string.Empty;
    }

    public class PropertyCollection : IProperties
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public bool Has(string name) => _values.ContainsKey(name);
        public string Get(string name) => _values.TryGetValue(name, out var value) ? value : string.Empty;
        public void Set(string name, string value) => _values[name] = value;

        public IEnumerator<IProperty> GetEnumerator() =>
            _values.Select(pair => (IProperty) new Property(pair.Key, pair.Value)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private class Property : IProperty
        {
            public Property(string name, string value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; }
            public string Value { get; }
        }
    }

    public class UserAttachments : IUserAttachments
    {
        private readonly Dictionary<string, IUserAttachment> _attachments = new Dictionary<string, IUserAttachment>();

        public bool Has(string name) => _attachments.ContainsKey(name);
        public IUserAttachment Get(string name) => _attachments[name];
        public void Delete(string name) => _attachments.Remove(name);

        public IUserAttachment AddNew(string name)
        {
            var attachment = new UserAttachment();
            _attachments.Add(name, attachment);
            return attachment;
        }

        private class UserAttachment : IUserAttachment
        {
            public string AsString { get; set; }

            /// <summary>The attachment already lives in memory: there is nothing to upload.</summary>
            public void UploadAttachment() { }
        }
    }

    public class Field : IField
    {
        public Field(string name, TExportFieldType type = TExportFieldType.EFT_TextField, object value = null)
        {
            Name = name;
            FullName = name;
            Type = type;
            Value = value;
        }

        public string Name { get; }
        public string FullName { get; set; }
        public TExportFieldType Type { get; }
        public object Value { get; set; }
        public FieldList Children { get; set; }
        IFields IField.Children => Children;
        public FieldList Items { get; set; }
        IFieldItems IField.Items => Items;
    }

    public class FieldList : List<IField>, IFields, IFieldItems
    {
    }

    public class ProcessingCallback : IProcessingCallback
    {
        public List<string> Errors { get; } = new List<string>();
        public List<string> Warnings { get; } = new List<string>();

        public void ReportError(string message) => Errors.Add(message);
        public void ReportWarning(string message) => Warnings.Add(message);
    }

    public class RuleContext : IRuleContext
    {
        public RuleContext(IDocument document)
        {
            Document = document;
        }

        public FieldList Fields { get; } = new FieldList();
        IFields IRuleContext.Fields => Fields;
        public IDocument Document { get; }
        public bool CheckSucceeded { get; set; } = true;
        public string ErrorMessage { get; set; }
    }
}
