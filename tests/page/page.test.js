// The diary page (desktop/app/index.html) in Debian's Chromium, served at the host's address, with
// window.WinBridge played by the test and recording the page's calls to it.
const { test, before, after } = require('node:test');
const assert = require('node:assert');
const fs = require('node:fs');
const path = require('node:path');
const { chromium } = require('playwright-core');

const app = path.join(__dirname, '..', '..', 'desktop', 'app');
let browser;

before(async () => {
  browser = await chromium.launch({
    executablePath: '/usr/bin/chromium',
    args: ['--no-sandbox', '--disable-gpu', '--no-first-run', '--disable-background-networking',
      '--disable-component-update', '--disable-sync'],
  });
});
after(() => browser.close());

// Opens the page in a new profile; `restore` is what WinBridge.takeRestore hands back.
async function open(restore) {
  const context = await browser.newContext();
  await context.route('https://mooddiary.local/**', route =>
    route.fulfill({ path: path.join(app, new URL(route.request().url()).pathname) }));
  await context.addInitScript(restore => {
    window.calls = [];
    const record = name => (...args) => { window.calls.push([name, ...args]); return name === 'takeRestore' ? restore : undefined; };
    window.WinBridge = { takeRestore: record('takeRestore'), restoreDone: record('restoreDone'),
      purgeAndRestart: record('purgeAndRestart'), setDark: record('setDark') };
  }, restore || null);
  const page = await context.newPage();
  page.dialogs = [];
  page.on('dialog', d => { page.dialogs.push(d.message()); d.accept(); });
  await page.goto('https://mooddiary.local/index.html');
  return page;
}

const rows = page => page.$$eval('#rows tr', trs => trs.map(tr => [...tr.cells].map(td => td.textContent)));
const calls = page => page.evaluate(() => window.calls);

async function add(page, date, weather, mood, text) {
  await page.click('#add');
  await page.fill('#date', date);
  await page.fill('#weather', weather);
  await page.fill('#mood', mood);
  await page.fill('#text', text);
  await page.click('#save');
}

test('the diary: list, add, view, edit, delete', async () => {
  const page = await open();
  await add(page, '2024-01-02', '晴', '开心', '第一篇');
  await add(page, '2024-03-05', '', '', '');
  assert.deepStrictEqual(await rows(page), [
    ['1', '未填写', '未填写', '2024-03-05'],
    ['2', '晴', '开心', '2024-01-02'],
  ]);
  assert.strictEqual(await page.textContent('.count'), '共2篇日记');

  await page.click('text=2024-01-02');
  assert.strictEqual(await page.textContent('#dDate'), '2024年01月02日');
  assert.strictEqual(await page.textContent('#content'), '第一篇');

  await page.click('#edit');
  assert.strictEqual(await page.inputValue('#date'), '2024-01-02');
  await page.fill('#date', '2024-04-01');
  await page.fill('#weather', '');
  await page.click('#save');
  assert.strictEqual(await page.textContent('#dDate'), '2024年04月01日');
  assert.strictEqual(await page.textContent('#dWeather'), '');
  assert.strictEqual(await page.textContent('#dMood'), '开心');

  await page.click('#remove');
  assert.deepStrictEqual(page.dialogs, ['您真的要删除此日志吗？', '成功删除！']);
  assert.deepStrictEqual(await rows(page), [['1', '未填写', '未填写', '2024-03-05']]);

  await page.click('#delete');
  assert.strictEqual(page.dialogs[2], '请选中您要删除的那行的序号！');
  await page.click('#rows td');
  await page.click('#delete');
  assert.deepStrictEqual(page.dialogs.slice(3), ['您真的要删除此日志吗？', '成功删除！']);
  assert.strictEqual(await page.textContent('.count'), '共0篇日记');

  await page.click('#add');
  await page.click('#cancel');
  assert.strictEqual(page.dialogs[5], '您确定不保存当前日记吗？');
  assert.strictEqual(await page.isVisible('#list'), true);
  await page.context().close();
});

test('the host: restore, purge and the theme', async () => {
  const entry = { ID: 'a', DateTime: '2024-05-06', Weather: '雨', Mood: '平静', Content: '恢复' };
  let page = await open(JSON.stringify({ MoodDiary: JSON.stringify([entry]) }));
  assert.deepStrictEqual(await rows(page), [['1', '雨', '平静', '2024-05-06']]);
  assert.deepStrictEqual(await calls(page), [['takeRestore'], ['restoreDone']]);

  await page.click('#purge');
  const purge = (await calls(page))[2];
  assert.strictEqual(purge[0], 'purgeAndRestart');
  assert.deepStrictEqual(JSON.parse(JSON.parse(purge[1]).MoodDiary), [entry]);
  await page.context().close();

  page = await open();
  assert.strictEqual(await page.getAttribute('html', 'class'), 'dark');
  await page.uncheck('#dark');
  assert.deepStrictEqual((await calls(page))[1], ['setDark', false]);
  await page.reload();
  assert.strictEqual(await page.getAttribute('html', 'class'), '');
  await page.context().close();
});
