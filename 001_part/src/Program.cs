/*
 * Drives the user's own Chrome profile through eBay Australia's prelist flow to start a listing
 * from command-line arguments. It types a category, may pick a second category from the
 * suggestions, clicks each condition label and prints its text with a RETURN_ prefix for whatever
 * process reads the console, then blocks until a Quality.txt file appears beside the executable.
 * Once that file exists, it uploads the image paths from the first argument and fills in the
 * title, description and price.
 */
using System;
using System.IO;
using System.Threading;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Interactions;

class Program
{
    static void Main(string[] args)
    {
        string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        Console.WriteLine(baseDirectory);
        // Six arguments are required: args[0] holds the image paths and args[1] to args[5] are
        // read just below.
        if (args.Length < 6)
        {
            Console.WriteLine("Please provide a category as an argument.");
            return;
        }
        string category = args[1];
        string quality = args[2];
        string aspects = args[3];
        string nextAction = args[4];
        string secondCategory = args[5];

        // 1. Open Chrome
        string searchUrl = "https://www.ebay.com.au/sl/prelist/suggest";
        ChromeOptions options = new ChromeOptions();
        // Pointing at the Windows user's own Chrome profile directory gives the automated browser
        // that profile's cookies and sign-in.
        options.AddArgument($"--user-data-dir={Environment.GetEnvironmentVariable("USERPROFILE")}\\AppData\\Local\\Google\\Chrome\\User Data");
        using (var driver = new ChromeDriver(options))
        {
            var actions = new Actions(driver);
            try
            {
                // Open eBay.com.au
                driver.Navigate().GoToUrl(searchUrl);
                // Fixed sleeps stand in for waits, so if a page is slower than this, FindElement
                // throws NoSuchElementException and the catch below reports it.
                Thread.Sleep(2000);

                // Enter the search term
                driver.FindElement(By.CssSelector("input[class*='textbox__control']")).SendKeys(category);
                Thread.Sleep(2000);
                driver.FindElement(By.CssSelector("[aria-label=Search]")).Click();
                Thread.Sleep(2000);                
                // The textbox is looked up again after the search, and the second category is
                // typed only if it is still shown.
                var searchBox = driver.FindElement(By.CssSelector("input[class*='textbox__control']"));
                if (searchBox.Displayed)
                {
                    searchBox.SendKeys(secondCategory);
                    Thread.Sleep(2000);
                    // Only the first suggested category radio is clicked, and nothing is clicked
                    // when no suggestion appears.
                    var elements = driver.FindElements(By.CssSelector("input[type='radio'][name='categoryId']"));
                    Thread.Sleep(2000);
                    // Check if there are any matching elements
                    if (elements.Count > 0)
                    {
                        // Click on the first matching element
                        elements[0].Click();
                        Thread.Sleep(2000);
                    }
                }
                driver.FindElement(By.CssSelector("button.textual-display.btn.btn--secondary.prelist-radix__next-action")).Click();
                var buttons = driver.FindElements(By.CssSelector("label.field__label"));
                // Prints one "RETURN_Quality:<label text>" line per label, and the end marker
                // after the loop tells the reader that the list is complete.
                foreach (var button in buttons)
                {
                    button.Click();
                    Console.WriteLine("RETURN_Quality:" + button.Text);
                    Thread.Sleep(100);
                }
                Console.WriteLine("RETURN_QualityEnd:");
                Thread.Sleep(10000);
                // 计算Quality.txt文件的路径
                string qualityFilePath = baseDirectory + "Quality.txt";

                // 等待文件被创建
                while (!File.Exists(qualityFilePath))
                {
                    Thread.Sleep(500);
                }
                // The wait above has no timeout, and only the file's existence releases it because
                // its contents are never read here.
                using (StringReader reader = new StringReader(args[0].Trim()))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Paths may span several lines, each split on commas, so "a.jpg, b.jpg"
                        // yields two uploads, "a.jpg" and "b.jpg", after trimming.
                        string[] paths = line.Split(',');

                        foreach (string path in paths)
                        {
                            string cleanedFilePath = path.Trim();
                            Console.WriteLine("Processing file: " + cleanedFilePath);

                            // 使用 Selenium 进行文件上传
                            var input = driver.FindElement(By.CssSelector("input[type='file']"));
                            // The hidden file input is made visible and cleared before each
                            // SendKeys so one file is attached at a time, with five seconds
                            // allowed per upload.
                            driver.ExecuteScript("arguments[0].style.display = 'block';", input); // 使输入框可见
                            driver.ExecuteScript("arguments[0].value = '';", input);
                            input.SendKeys(cleanedFilePath);
                            Thread.Sleep(5000);
                        }
                        Console.WriteLine();
                    }
                }
                // Enter title, fill in description, and enter price
                driver.FindElement(By.Name("title")).SendKeys(args[1]);
                Thread.Sleep(500);
                driver.FindElement(By.Name("description")).SendKeys(args[2]);
                Thread.Sleep(500);
                driver.FindElement(By.Name("price.amount")).SendKeys(args[3]);
                Thread.Sleep(500);
                Thread.Sleep(20000);
            }
            catch (NoSuchElementException ex)
            {
                // Any lookup in the try block that matches nothing lands here, whatever element it
                // was looking for.
                Console.WriteLine($"An error occurred: Could not find the 'Next' button. {ex.Message}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"An error occurred: {ex.Message}");
            }
            finally
            {
                // Close the browser
                driver.Quit();
            }
        }
    }
}
