CREATE TABLE IF NOT EXISTS "user" (
    "user_id" integer primary key not null,
    "first_name" varchar,
    "last_name" varchar,
    "email" varchar,
    "phone" varchar,
    "authorization" varchar,
    "username" varchar
)
--BEGIN-STATEMENT--
CREATE TABLE IF NOT EXISTS "service_client" (
    "id" integer primary key not null,
    "service_client_id" integer,
    "contractor_id" integer,
    "client_person_id" integer,
    "service_client_name" varchar,
    "service_client_street" varchar,
    "service_client_city" varchar,
    "service_client_state" varchar,
    "service_client_zip_code" varchar,
    "service_client_phone" varchar,
    "service_client_email" varchar,
    "contractor_name" varchar,
    "contractor_street" varchar,
    "contractor_city" varchar,
    "contractor_state" varchar,
    "contractor_zip_code" varchar,
    "contractor_phone" varchar,
    "contractor_email" varchar,
    "contractor_type" varchar,
    "date_added_utc" bigint,
    "date_last_ordered_utc" bigint,
    "is_primary" integer
)
--BEGIN-STATEMENT--
CREATE TABLE IF NOT EXISTS "jobsite" (
    "id" integer primary key not null,
    "jobsite_id" integer,
    "jobsite_name" varchar(100),
    "jobsite_description" varchar,
    "location" varchar(100),
    "city" varchar(50),
    "state" varchar(3),
    "postal_code" varchar(50),
    "country" varchar(3),
    "parcel_number" varchar(50),
    "xstreet" varchar(100),
    "bldg_log" varchar(100),
    "is_powerline_present" integer,
    "latitude" float,
    "longitude" float,
    "verify_status" integer,
    "jobsite_type" integer
)
--BEGIN-STATEMENT--
CREATE TABLE IF NOT EXISTS "jobsite_type" (
    "id" integer primary key not null,
    "type_name" varchar
)
--BEGIN-STATEMENT--
CREATE TABLE IF NOT EXISTS "job" (
    "id" integer primary key not null,
    "client_id" integer,
    "contractor_id" integer,
    "contact_person_id" integer,
    "job_person_id" integer,
    "pour_id" integer,
    "jobsite_id" integer,
    "request_status" varchar,
    "sort_order" integer,
    "request_site_id" integer,
    "client_name" varchar,
    "contractor_name" varchar,
    "jobsite_name" varchar,
    "jobsite_type" varchar,
    "location" varchar,
    "city" varchar,
    "state" varchar,
    "postal_code" varchar,
    "parcel_number" varchar,
    "xstreet" varchar,
    "bldg_lot" varchar,
    "latitude" float,
    "longitude" float,
    "verify_status" integer,
    "is_verify_requested" integer,
    "is_powerline_present" integer,
    "is_cod" integer,
    "job_status" varchar,
    "job_date_client" bigint,
    "job_time_utc" bigint,
    "job_time_client" bigint,
    "call_time_utc" bigint,
    "call_time_client" bigint,
    "confirm_time_utc" bigint,
    "confirm_time_client" bigint,
    "eta_minutes" integer,
    "eta_duration_string" varchar,
    "eta_miles" integer,
    "yards_estimated" float,
    "yards_pumped" float,
    "eq_sent_size" varchar,
    "eq_min_size" varchar,
    "eq_max_size" varchar,
    "payment_status" varchar,
    "payment_total" float,
    "payment_line_items" float,
    "payment_balance" float,
    "minutes_on_job" integer,
    "duration_on_job_string" varchar,
    "minutes_traveled" integer,
    "duration_traveled_string" varchar
)
--BEGIN-STATEMENT--
CREATE TABLE IF NOT EXISTS "job_status_change" (
    "id" integer primary key autoincrement not null,
    "user_id" integer,
    "client_id" integer,
    "job_id" integer,
    "job_name" varchar,
    "status_id" integer,
    "status_str" varchar,
    "prev_status_id" integer,
    "prev_status_str" varchar,
    "update_date" bigint
)
--BEGIN-STATEMENT--
CREATE TABLE IF NOT EXISTS "ui_setting" (
    "id" integer primary key autoincrement not null,
    "service_client_id" integer,
    "service_client_contractor_id" integer,
    "name" varchar,
    "api_mapping" varchar,
    "label" varchar,
    "default_value" varchar,
    "category" varchar,
    "type" varchar,
    "is_required" integer,
    "is_hidden" integer,
    "is_read_only" integer,
    "is_inactive" integer,
    "display_params" varchar,
    "sort_order" integer,
    "validation" varchar,
    "validation_params" varchar,
    "validation_message" varchar,
    "tip_text" varchar,
    "value_source_url" varchar,
    "value_source_url_params" varchar
)
--BEGIN-STATEMENT--
CREATE TABLE IF NOT EXISTS "work_request_sync" (
    "id" integer primary key autoincrement not null,
    "local_service_client_id" integer,
    "local_service_client_contractor_id" integer,
    "local_jobsite_id" integer,
    "local_equipment_size_id" integer,
    "local_status" integer,
    "local_received_id" integer,
    "local_selected_site_name" varchar,
    "local_selected_site_address" varchar,
    "job_date" varchar,
    "job_time" varchar,
    "job_status_id" varchar,
    "job_type_id" varchar,
    "customer_id" varchar,
    "site_source" varchar,
    "jobsite_id" varchar,
    "user_site_id" varchar,
    "client_site_id" varchar,
    "is_update_client_site_id" varchar,
    "job_name" varchar,
    "region_id" varchar,
    "po_number" varchar,
    "is_power_line_present" varchar,
    "size_request_id" varchar,
    "max_size" varchar,
    "estimated_volume" varchar,
    "estimated_hours" varchar,
    "extra_systems" varchar,
    "job_notes" varchar,
    "caller_id" varchar,
    "caller" varchar,
    "material_supplier_id" varchar
)
--BEGIN-STATEMENT--
CREATE TABLE IF NOT EXISTS "equipment_class" (
    "id" integer primary key not null,
    "name" varchar,
    "description" varchar
)
--BEGIN-STATEMENT--
CREATE TABLE IF NOT EXISTS "equipment_category" (
    "id" integer primary key not null,
    "parent_id" integer,
    "name" varchar,
    "description" varchar
)
--BEGIN-STATEMENT--
CREATE TABLE IF NOT EXISTS "equipment_size" (
    "id" integer primary key not null,
    "parent_id" integer,
    "name" varchar,
    "description" varchar
)
--BEGIN-STATEMENT--
CREATE TABLE IF NOT EXISTS "blob" (
    "id" integer primary key autoincrement not null,
    "blob_id" integer,
    "name" varchar,
    "title" varchar,
    "description" varchar,
    "provider_key" varchar,
    "thumbnail" varchar,
    "download_state" integer,
    "data_path" varchar
)
--BEGIN-STATEMENT--
CREATE TABLE IF NOT EXISTS "equipment_size_blob" (
    "id" integer primary key not null,
    "equipment_size_id" integer,
    "blob_id" integer
)
--BEGIN-STATEMENT--
CREATE TABLE IF NOT EXISTS "service_client_equipment" (
    "id" integer primary key not null,
    "client_id" integer,
    "equip_id" integer
)
