-- Tables, views and procedures the library's jobs read and write, in the plainest form MariaDB runs
-- (MariaDB stands in for the product's SQL Server). Loaded into both databases: the main one and the "other" one.

-- config
CREATE TABLE tb_sys_config_param (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  config_key VARCHAR(200) NOT NULL,
  config_value TEXT NULL
);

-- operate log (other database)
CREATE TABLE erp_operate_log (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  action_url VARCHAR(500) NULL,
  source_biz_name VARCHAR(200) NULL,
  source_biz_no VARCHAR(100) NULL,
  source_biz_type INT NULL,
  source_ip VARCHAR(50) NULL,
  store_id BIGINT NOT NULL,
  emp_id BIGINT NOT NULL,
  emp_name VARCHAR(100) NULL,
  module_type INT NOT NULL,
  is_complete TINYINT(1) NOT NULL,
  complete_time DATETIME NULL,
  request_content TEXT NULL,
  response_content TEXT NULL,
  create_time DATETIME NOT NULL,
  update_time DATETIME NULL
);

-- marketing
CREATE TABLE tb_mkt_base (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(200) NULL,
  is_enable TINYINT(1) NOT NULL,
  s_time DATETIME NULL,
  e_time DATETIME NULL
);

CREATE TABLE tb_mkt_book_fair (
  id BIGINT PRIMARY KEY,
  store_id BIGINT NOT NULL,
  sys_user_id BIGINT NOT NULL,
  discount_type INT NOT NULL,
  exclude_mkt_ids VARCHAR(1000) NULL
);

CREATE TABLE tb_mkt_coupon (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  activity_id BIGINT NOT NULL,
  type INT NOT NULL,
  amount DECIMAL(18,2) NOT NULL,
  module INT NOT NULL,
  is_register_give INT NOT NULL DEFAULT 0,
  full_amount DECIMAL(18,2) NOT NULL DEFAULT 0,
  effective_type INT NOT NULL,
  expiry_sdate DATETIME NULL,
  expiry_edate DATETIME NULL,
  get_start INT NOT NULL DEFAULT 0,
  days INT NOT NULL DEFAULT 0,
  limit_get INT NOT NULL DEFAULT 0,
  stocks INT NOT NULL,
  apply_product VARCHAR(500) NULL,
  apply_store VARCHAR(500) NULL,
  apply_channel VARCHAR(500) NULL,
  apply_scene VARCHAR(500) NULL
);

-- jobs
CREATE TABLE tb_sys_job (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(200) NOT NULL,
  class_full_name VARCHAR(500) NOT NULL
);

CREATE TABLE tb_logs_job (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  created_date DATETIME NOT NULL,
  sys_job_id BIGINT NULL,
  execute_status INT NULL,
  content LONGTEXT NULL
);
