/*
 * Drives the price-file and statistics-template endpoints through a signed-in client and checks
 * each outcome straight in the database with Api.Scalar. Price-file templates are saved through
 * the shared SaveTemplate helper, and the import test reuses it to pick a template for RunImport.
 * The import test then polls the job row until the importer, running outside the request, marks
 * the job finished. Statistics templates are created, saved again with fewer links, and refused
 * when the body carries only a flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace BRILEVIO.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// Saves a two-row template, type 1 reading column 0 and type 2 reading column 2, and
        /// returns its id. The endpoint answers 202 Accepted with a list of ids; Single fails the
        /// test if that list holds more or fewer than one.
        /// </summary>
        private static int SaveTemplate(Api api, string name)
        {
            var saved = api.Post("PriceFileTemplates", new
            {
                Name = name,
                PriceFileTemplateRows = new[] { new { TemplateColumnType = 1, Column = 0 }, new { TemplateColumnType = 2, Column = 2 } }
            });
            Assert.Equal(HttpStatusCode.Accepted, saved.StatusCode);
            return Api.Read<List<int>>(saved).Single();
        }

        [Fact]
        public void PriceFileTemplatesAreSavedAndDeleted()
        {
            using (var api = Api.SignedIn())
            {
                // Api.Unique keeps the name apart from earlier runs, so the lookups by name find
                // only this run's row.
                string name = "Mall " + Api.Unique;
                int id = SaveTemplate(api, name);
                Assert.Equal(1, Api.Scalar("SELECT COUNT(*) FROM MallarPrisfiler WHERE id = @i AND MallNamn = @n AND Borttagen = 0", "@i", id, "@n", name));
                Assert.Equal(1, Api.Scalar("SELECT COUNT(*) FROM MallarPrisfilerRader WHERE mallid = @i AND KolumnTyp = 1 AND Kolumn = 0", "@i", id));
                Assert.Equal(1, Api.Scalar("SELECT COUNT(*) FROM MallarPrisfilerRader WHERE mallid = @i AND KolumnTyp = 2 AND Kolumn = 2", "@i", id));

                // Deleting keeps the row and sets Borttagen to 1, as the next query shows. An id
                // 1000000 past this one has no row and gives 404.
                Assert.Equal(HttpStatusCode.NoContent, api.Delete("PriceFileTemplates/" + id).StatusCode);
                Assert.Equal(1, Api.Scalar("SELECT COUNT(*) FROM MallarPrisfiler WHERE id = @i AND Borttagen = 1", "@i", id));
                Assert.Equal(HttpStatusCode.NotFound, api.Delete("PriceFileTemplates/" + (id + 1000000)).StatusCode);
            }
        }

        [Fact]
        public void AnUploadedPriceFileIsImportedForTwoStoresByTheImporterWhoseProgressAndCompletionLandOnTheJob()
        {
            int store1 = TestStore.Create().Id, store2 = TestStore.Create().Id;
            string description = "Vårpriser " + Api.Unique;
            // Two semicolon-separated lines; the template from SaveTemplate reads their column 0
            // and column 2, for example A1 and 1995.
            byte[] file = Encoding.UTF8.GetBytes("A1;Cykel;1995\r\nA2;Hjälm;499\r\n");
            using (var api = Api.SignedIn())
            {
                // The web office uploads the file with a job for the stores; no template is chosen yet.
                var uploaded = api.Post("PriceFileJobs/Post", new { Start = DateTime.Now, PriceFile = new { Description = description, File = file }, Stores = new[] { new { Id = store1 } } });
                Assert.Equal(HttpStatusCode.NoContent, uploaded.StatusCode);
                // The upload answers 204 without returning the file id, so the id is found through
                // the unique description. .Value throws if no row matched.
                int fileId = Api.Scalar("SELECT id FROM Prisfiler WHERE FilBeskrivning = @d", "@d", description).Value;
                Assert.Equal(store1, Api.Scalar("SELECT b.butikregisterid FROM prisfilerjobb_butikregister b JOIN prisfilerjobb j ON j.id = b.prisfilerjobbid WHERE j.prisfilerid = @f", "@f", fileId));

                int templateId = SaveTemplate(api, "Mall " + Api.Unique);
                // RunImport names both stores, though the upload named only store1; the job it
                // starts gets links to both, which the next assert checks.
                var started = api.Post("RunImport", new { FileId = fileId, TemplateId = templateId, StoreIds = new[] { store1, store2 } });
                Assert.Equal(HttpStatusCode.OK, started.StatusCode);
                int job = Api.Read<List<int>>(started).Single();
                Assert.Equal(2, Api.Scalar("SELECT COUNT(*) FROM prisfilerjobb_butikregister WHERE prisfilerjobbid = @j AND butikregisterid IN (@a, @b)", "@j", job, "@a", store1, "@b", store2));

                // The importer runs on its own and reports through PriceFileJobs/UpdateProgress and CompleteJob.
                bool done = false;
                // Polls up to 120 times with 500 ms pauses, about a minute in all, until the job
                // has fardig = 1 and artiklarklara above zero. The loop stops early as soon as
                // both hold.
                for (int i = 0; i < 120 && !done; i++)
                {
                    done = Api.Scalar("SELECT COUNT(*) FROM prisfilerjobb WHERE id = @j AND fardig = 1 AND artiklarklara > 0", "@j", job) == 1;
                    if (!done) Thread.Sleep(500);
                }
                Assert.True(done, "the importer's progress and completion did not land on job " + job);

                // A file id 1000000 past the real one matches no file, so RunImport answers 404
                // instead of starting a job.
                Assert.Equal(HttpStatusCode.NotFound, api.Post("RunImport", new { FileId = fileId + 1000000, TemplateId = templateId, StoreIds = new[] { store1 } }).StatusCode);
            }
        }

        [Fact]
        public void AStatisticsTemplateIsSavedWithItsRegionsStoresAndDepartments()
        {
            var a = TestStore.Create();
            int region = a.RegionId, store1 = a.Id, store2 = TestStore.Create().Id;
            // The department is made directly by PriceData.ChainDepartment in the first store's
            // region and then linked by the template.
            int department = PriceData.ChainDepartment(region, "Cyklar");
            string name = "Statistik " + Api.Unique;
            using (var api = Api.SignedIn())
            {
                var created = api.Post("Template", new
                {
                    Name = name, Rolling = true, Month = true,
                    RegionIds = new[] { region }, StoreIds = new[] { store1, store2 }, ChainDepartmentIds = new[] { department }
                });
                Assert.Equal(HttpStatusCode.Created, created.StatusCode);
                // Week was not sent, so vecka is expected to be 0; the id is read from the row
                // that matches both the name and the flags.
                int id = Api.Scalar("SELECT id FROM mallar WHERE namn = @n AND rullande = 1 AND manad = 1 AND vecka = 0", "@n", name).Value;
                Assert.Equal(region, Api.Scalar("SELECT regionid FROM mallar_region WHERE mallarid = @m", "@m", id));
                Assert.Equal(2, Api.Scalar("SELECT COUNT(*) FROM butikregister_mallar WHERE mallarid = @m AND butikregisterid IN (@a, @b)", "@m", id, "@a", store1, "@b", store2));
                Assert.Equal(department, Api.Scalar("SELECT varugrupperregionid FROM mallar_varugrupperregion WHERE mallarid = @m", "@m", id));

                // Saved again with one store: the other store's link goes, the rest stays.
                var updated = api.Post("Template", new
                {
                    Id = id, Name = name, Rolling = true, Week = true,
                    RegionIds = new[] { region }, StoreIds = new[] { store2 }, ChainDepartmentIds = new[] { department }
                });
                // Saving again with an Id answers 200 rather than 201. Week replaces Month here,
                // so the flags flip to vecka 1 and manad 0.
                Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
                Assert.Equal(store2, Api.Scalar("SELECT butikregisterid FROM butikregister_mallar WHERE mallarid = @m", "@m", id));
                Assert.Equal(1, Api.Scalar("SELECT COUNT(*) FROM mallar WHERE id = @m AND vecka = 1 AND manad = 0", "@m", id));
                // The region link still counts exactly one after the second save, so it is
                // replaced and not added a second time.
                Assert.Equal(1, Api.Scalar("SELECT COUNT(*) FROM mallar_region WHERE mallarid = @m", "@m", id));

                // A body with only Rolling set, with no name and no id, is refused with 400.
                Assert.Equal(HttpStatusCode.BadRequest, api.Post("Template", new { Rolling = true }).StatusCode);
            }
        }
    }
}
