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

-- warehouse stock: one stock table per store (the stores the tests use)
CREATE TABLE tb_sto_whse_sku_stock101 (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  store_id BIGINT NOT NULL,
  sku_id BIGINT NOT NULL DEFAULT 0,
  product_id BIGINT NOT NULL DEFAULT 0,
  specset VARCHAR(200) NULL,
  whse_id BIGINT NOT NULL,
  area_id BIGINT NOT NULL,
  shelf_id BIGINT NOT NULL,
  count INT NOT NULL
);
CREATE TABLE tb_sto_whse_sku_stock102 LIKE tb_sto_whse_sku_stock101;

CREATE TABLE tb_whse_trans_sku_stock (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  store_id BIGINT NOT NULL,
  sku_id BIGINT NOT NULL,
  whse_id BIGINT NOT NULL,
  area_id BIGINT NOT NULL,
  shelf_id BIGINT NOT NULL,
  count INT NOT NULL
);

-- lock sources (views in the product, plain tables here)
CREATE TABLE v_whse_stockallot_details (
  stockallot_id BIGINT NOT NULL,
  out_store_id BIGINT NOT NULL,
  out_whse_id BIGINT NOT NULL,
  area_id BIGINT NOT NULL,
  shelf_id BIGINT NOT NULL,
  sku_id BIGINT NOT NULL,
  count INT NOT NULL,
  stock_status INT NOT NULL,
  invalid INT NOT NULL,
  status INT NOT NULL
);

CREATE TABLE v_whse_biz_out_in_details (
  biz_out_in_id BIGINT NOT NULL,
  out_store_id BIGINT NOT NULL,
  out_whse_id BIGINT NOT NULL,
  area_id BIGINT NOT NULL,
  shelf_id BIGINT NOT NULL,
  sku_id BIGINT NOT NULL,
  count INT NOT NULL,
  invalid INT NOT NULL,
  status INT NOT NULL
);

CREATE TABLE v_pur_ret_order_details (
  ret_order_id BIGINT NOT NULL,
  store_id BIGINT NOT NULL,
  whse_id BIGINT NOT NULL,
  area_id BIGINT NOT NULL,
  shelf_id BIGINT NOT NULL,
  sku_id BIGINT NOT NULL,
  count INT NOT NULL,
  status INT NOT NULL
);

CREATE TABLE tb_store_order_follow (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  store_id BIGINT NOT NULL,
  sku_id BIGINT NOT NULL,
  order_status INT NOT NULL,
  wholesale_id BIGINT NULL,
  allocation_rec_total_count INT NULL,
  pur_order_follow_rec_total_count INT NULL,
  store_delivery_count INT NULL,
  created_date DATETIME NOT NULL
);

CREATE TABLE tb_whse (id BIGINT PRIMARY KEY, store_id BIGINT NOT NULL, is_default_use TINYINT(1) NOT NULL);
CREATE TABLE tb_whse_area (id BIGINT PRIMARY KEY, store_id BIGINT NOT NULL, is_default_use TINYINT(1) NOT NULL);
CREATE TABLE tb_whse_area_shelf (id BIGINT PRIMARY KEY, store_id BIGINT NOT NULL, is_default_use TINYINT(1) NOT NULL);

CREATE TABLE tb_whse_stock_change_log (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  store_id BIGINT NOT NULL,
  source_biz_no VARCHAR(100) NULL,
  source_biz_type INT NOT NULL,
  source_biz_name VARCHAR(100) NULL,
  change_content TEXT NULL,
  is_changed TINYINT(1) NOT NULL,
  create_time DATETIME NOT NULL,
  remark VARCHAR(500) NULL
);

-- member e-wallet
CREATE TABLE tb_mbr_card_user (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  user_id BIGINT NOT NULL,
  balance DECIMAL(18,2) NOT NULL DEFAULT 0
);

CREATE TABLE tb_user_funds_flow (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  user_id BIGINT NOT NULL,
  amount DECIMAL(18,2) NOT NULL,
  trade_type INT NOT NULL,
  balance DECIMAL(18,2) NOT NULL,
  biz_type INT NOT NULL,
  biz_id BIGINT NOT NULL,
  serial_no VARCHAR(50) NULL,
  trade_no VARCHAR(100) NULL,
  order_no VARCHAR(100) NULL,
  pay_method INT NOT NULL,
  is_freeze TINYINT(1) NOT NULL,
  is_enable TINYINT(1) NOT NULL,
  trade_source INT NOT NULL,
  created_date DATETIME NOT NULL,
  store_id BIGINT NOT NULL
);

CREATE TABLE tb_user_trade_record (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  user_id BIGINT NOT NULL,
  flow_id BIGINT NOT NULL,
  order_no VARCHAR(100) NULL,
  serial_no VARCHAR(50) NULL,
  amount DECIMAL(18,2) NOT NULL,
  trade_type INT NOT NULL,
  biz_type INT NOT NULL,
  pay_method INT NOT NULL,
  content VARCHAR(500) NULL,
  created_date DATETIME NOT NULL,
  cert_img_path VARCHAR(500) NULL
);

-- the member's e-wallet balance, as amount
CREATE PROCEDURE p_member_account(IN userId BIGINT)
  SELECT IFNULL(SUM(balance), 0) AS amount FROM tb_mbr_card_user WHERE user_id = userId;

-- WeCom: the SCRM corp account (other database) and the access token
CREATE TABLE scrm_sys_corp_account (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  company_name VARCHAR(200) NOT NULL,
  wecom_corp_id VARCHAR(100) NOT NULL,
  wecom_agent_id VARCHAR(100) NOT NULL,
  wecom_agent_secret VARCHAR(200) NOT NULL,
  wecom_agent_name VARCHAR(200) NOT NULL,
  type INT NOT NULL,
  is_delete TINYINT(1) NOT NULL,
  create_user_id BIGINT NOT NULL,
  create_user_name VARCHAR(100) NULL,
  create_time DATETIME NOT NULL,
  update_user_id BIGINT NULL,
  update_user_name VARCHAR(100) NULL,
  update_time DATETIME NULL
);

CREATE TABLE tb_wx_account_ent_token (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  expires_in INT NOT NULL,
  access_token VARCHAR(600) NULL,
  expires_time DATETIME NOT NULL
);

-- pay: the store's pay app, its terminals (B扫C = 1, H5与JSAPI = 2) and their POS bindings, pay and refund logs
CREATE TABLE tb_sto_store (id BIGINT PRIMARY KEY, name VARCHAR(200) NULL);

CREATE TABLE tb_sto_pos (id BIGINT AUTO_INCREMENT PRIMARY KEY, store_id BIGINT NOT NULL, no VARCHAR(20) NOT NULL);

CREATE TABLE tb_sto_pay_base (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  store_id BIGINT NOT NULL,
  provider VARCHAR(50) NOT NULL,
  app_id VARCHAR(100) NOT NULL,
  app_key VARCHAR(200) NOT NULL,
  source_no VARCHAR(20) NULL
);

CREATE TABLE tb_sto_pay_terminal (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  store_id BIGINT NOT NULL,
  pay_app_id BIGINT NOT NULL,
  merchant_code VARCHAR(50) NOT NULL,
  terminal_code VARCHAR(50) NOT NULL,
  channel INT NOT NULL,
  order_index INT NOT NULL DEFAULT 0
);

CREATE TABLE tb_sto_pay_teriminal_pos_rel (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  pay_teriminal_id BIGINT NOT NULL,
  pos_id BIGINT NOT NULL
);

CREATE TABLE tb_sto_pay_log (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  store_id BIGINT NOT NULL,
  pay_amount INT NOT NULL,
  merchant_code VARCHAR(50) NULL,
  terminal_code VARCHAR(50) NULL,
  pay_code VARCHAR(50) NULL,
  pay_biz_no VARCHAR(100) NULL,
  source_biz_no VARCHAR(100) NULL,
  source_biz_remark VARCHAR(500) NULL,
  extern_param TEXT NULL,
  transaction_id VARCHAR(100) NULL,
  third_party_name VARCHAR(50) NULL,
  thirdparty_order_id VARCHAR(100) NULL,
  thirdparty_pay_info VARCHAR(500) NULL,
  thirdparty_buyer_id VARCHAR(100) NULL,
  thirdparty_buyer_name VARCHAR(100) NULL,
  create_time DATETIME NOT NULL,
  status INT NOT NULL,
  update_time DATETIME NULL,
  reason VARCHAR(500) NULL
);

CREATE TABLE tb_sto_pay_refund_log (
  id BIGINT AUTO_INCREMENT PRIMARY KEY,
  store_id BIGINT NOT NULL,
  pay_log_id BIGINT NOT NULL,
  refund_amount INT NOT NULL,
  transaction_id VARCHAR(100) NULL,
  serial_number VARCHAR(50) NULL,
  refund_remark VARCHAR(50) NULL,
  create_time DATETIME NOT NULL,
  refund_status INT NOT NULL,
  update_time DATETIME NULL,
  reason VARCHAR(500) NULL
);
