ALTER TABLE "user" ADD COLUMN "country_code" varchar
--BEGIN-STATEMENT--
ALTER TABLE "job" ADD COLUMN "local_jobsite_id" integer
--BEGIN-STATEMENT--
ALTER TABLE "job_status_change" ADD COLUMN "is_hidden" integer
--BEGIN-STATEMENT--
ALTER TABLE "work_request_sync" ADD COLUMN "local_selected_site_verify_status" integer
