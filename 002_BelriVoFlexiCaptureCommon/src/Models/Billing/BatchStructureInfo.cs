using System.Collections.Generic;
using System.Linq;
using ABBYY.FlexiCapture;

namespace BelriVo.FlexiCapture.Common.Models.Billing
{
    /// <summary>
    /// Snapshot of a batch's documents and pages; a page counts as recognized once recognition
    /// matched it to a section of a Document Definition.
    /// </summary>
    public class BatchStructureInfo
    {
        public List<DocumentStructure> Documents { get; set; } = new List<DocumentStructure>();

        public BatchStructureInfo() { }

        public BatchStructureInfo(IBatch batch)
        {
            foreach (var document in batch.Documents)
            {
                Documents.Add(new DocumentStructure
                {
                    Id = document.Id,
                    PagesRecognized = document.Pages.Select(page => !string.IsNullOrEmpty(page.SectionName)).ToList()
                });
            }
        }

        public int GetRecognizedPagesCount()
        {
            return Documents.Sum(document => document.PagesRecognized.Count(recognized => recognized));
        }

        public bool HasRecognizedPages()
        {
            return GetRecognizedPagesCount() > 0;
        }

        public class DocumentStructure
        {
            public int Id { get; set; }
            /// <summary>One entry a page, in order: whether it is recognized.</summary>
            public List<bool> PagesRecognized { get; set; } = new List<bool>();
        }
    }
}
